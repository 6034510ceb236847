/*
 * Holds the message text and the progress-bar flag for a progress dialog. The bar is shown by
 * default, and a sample message is filled in only in design mode; neither auto-property raises a
 * change notification.
 */
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels
{
    public class ProgressDialogViewModel : InfrastructureViewModel
    {
        #region Properties
        public string Message { get; set; }

        public bool ShowProgressBar { get; set; }
        #endregion

        #region Constructors
        public ProgressDialogViewModel()
        {
            ShowProgressBar = true;
            if (IsInDesignMode)
            {
                Message = "Applikationen håller på att göra något tidskrävande.\nDetta kan ta en stund.";
            }
        }
        #endregion
    }
}
