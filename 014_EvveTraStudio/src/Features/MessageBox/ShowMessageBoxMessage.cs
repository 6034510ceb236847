/*
 * Message object that carries what a WPF message box needs: title, text, button set, icon and the
 * default result. It holds only data.
 */
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;

namespace EvveTra.Studio.Features.MessageBox
{
    public class ShowMessageBoxMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public WpfMessageBoxButton Button { get; set; }
        public WpfMessageBoxImage Image { get; set; }
        public WpfMessageBoxResult DefaultResult { get; set; }

        public ShowMessageBoxMessage(
            string title, 
            string text,
            WpfMessageBoxButton button, 
            WpfMessageBoxImage image,
            WpfMessageBoxResult defaultResult)
        {
            Title = title;
            Text = text;
            Button = button;
            Image = image;
            DefaultResult = defaultResult;
        }
    }
}
