/*
 * Two page orientations a layout can take: portrait or landscape.
 */
namespace EvveTra.Studio.Model
{
    public enum Layout
    {
        Portrait,
        Landscape
    }
}
