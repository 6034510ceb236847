namespace EvveTra.Windows.Core.DialogService
{
    public delegate void DialogControlCloseRequestedDelegate();

    /// <summary>
    /// The view of a dialog view model (a UserControl); raising CloseRequested closes its window.
    /// </summary>
    public interface IDialogControl
    {
        event DialogControlCloseRequestedDelegate CloseRequested;

        object DataContext { get; set; }

        double Width { get; set; }

        double Height { get; set; }
    }
}
