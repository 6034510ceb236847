using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;

namespace EvveTra.Studio.Events;

/// <summary>
/// Asks the main window to show a message box on the UI thread; the sender waits until it is
/// closed.
/// </summary>
public class ShowMessageBox
{
    public string Title { get; set; }
    public string Text { get; set; }
    public WpfMessageBoxImage Image { get; set; }
    public WpfMessageBoxButton Button { get; set; }
    public WpfMessageBoxResult DefaultResult { get; set; }
}
