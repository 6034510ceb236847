namespace EvveTra.Windows.Core.DialogService
{
    public delegate void DialogCloseRequested(IDialogViewModel sender);

    /// <summary>
    /// A view model shown by the dialog service; it sets DialogResult and raises CloseRequested to
    /// close its window.
    /// </summary>
    public interface IDialogViewModel
    {
        string Title { get; }

        bool? DialogResult { get; }

        event DialogCloseRequested CloseRequested;
    }
}
