/*
 * Holds one message string for an info window, set through the constructor; InfoMessage is a plain
 * auto-property that raises no change notification.
 */
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels.InfoWindow
{
    public class InfoWindowViewModel : ViewModelBase
    {
        #region Constructors

        public InfoWindowViewModel(string infoMessage)
        {
            this.InfoMessage = infoMessage;
        }
        #endregion

        #region Properties

        public string InfoMessage { get; set; }
        #endregion
    }
}
