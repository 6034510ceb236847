/*
 * Message data for a progress dialog: the text to display and whether a progress bar is shown.
 */
namespace EvveTra.Studio.Features.ProgressDialog
{
    public class ShowProgressDialogMessage
    {
        public string Message { get; set; }
        public bool ShowProgressBar { get; set; }

        public ShowProgressDialogMessage(string message, bool showProgressBar)
        {
            Message = message;
            ShowProgressBar = showProgressBar;
        }
    }
}
