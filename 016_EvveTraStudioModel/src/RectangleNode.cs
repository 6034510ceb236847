/*
 * Schema node that wraps a RectangleInfo set once at construction.
 */
namespace EvveTra.Studio.Model
{
    public class RectangleNode : SchemaNode
    {
        public RectangleInfo Info { get; private set; }

        public RectangleNode(RectangleInfo info)
        {
            Info = info;
        }
    }
}
