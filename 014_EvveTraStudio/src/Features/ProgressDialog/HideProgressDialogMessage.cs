/*
 * Empty marker message; its type alone carries the meaning.
 */
namespace EvveTra.Studio.Features.ProgressDialog
{
    public class HideProgressDialogMessage
    {
    }
}
