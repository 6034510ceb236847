using System.Linq;
using System.Windows;

namespace EvveTra.Wpf.Controls.Dialogs.WpfMessageBox
{
    public enum WpfMessageBoxButton
    {
        OK,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    public enum WpfMessageBoxImage
    {
        None,
        Question,
        Information,
        Warning,
        Exclamation,
        Error,
        Stop
    }

    public enum WpfMessageBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    /// <summary>
    /// A message box prepared by WpfMessageBox.Create and shown by WpfMessageBox.Show(model).
    /// </summary>
    public class WpfMessageBoxModel
    {
        public string Text { get; set; }

        public string Caption { get; set; }

        public WpfMessageBoxButton Button { get; set; }

        public WpfMessageBoxImage Image { get; set; }

        public WpfMessageBoxResult DefaultResult { get; set; }
    }

    /// <summary>
    /// Modal message box, owned by the active window of the application; closing it with the
    /// window's close button gives Cancel, or No when there is no Cancel button.
    /// </summary>
    public static class WpfMessageBox
    {
        /// <summary>
        /// Only stores the values; nothing is shown until Show(model).
        /// </summary>
        public static WpfMessageBoxModel Create(string text, string caption, WpfMessageBoxButton button, WpfMessageBoxImage image, WpfMessageBoxResult defaultResult)
        {
            return new WpfMessageBoxModel { Text = text, Caption = caption, Button = button, Image = image, DefaultResult = defaultResult };
        }

        public static WpfMessageBoxResult Show(WpfMessageBoxModel model)
        {
            return Show(model.Text, model.Caption, model.Button, model.Image, model.DefaultResult);
        }

        /// <summary>
        /// resourceString is shown as passed; it is not looked up.
        /// </summary>
        public static WpfMessageBoxResult Show(string resourceString, string caption = "", WpfMessageBoxButton button = WpfMessageBoxButton.OK,
            WpfMessageBoxImage icon = WpfMessageBoxImage.None, WpfMessageBoxResult defaultResult = WpfMessageBoxResult.None)
        {
            // With no active window the box has no owner.
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            var buttons = button switch
            {
                WpfMessageBoxButton.OkCancel => MessageBoxButton.OKCancel,
                WpfMessageBoxButton.YesNo => MessageBoxButton.YesNo,
                WpfMessageBoxButton.YesNoCancel => MessageBoxButton.YesNoCancel,
                _ => MessageBoxButton.OK
            };
            // In WPF, Warning and Exclamation are the same value, and so are Error and Stop, so
            // each pair shows the same icon.
            var image = icon switch
            {
                WpfMessageBoxImage.Question => MessageBoxImage.Question,
                WpfMessageBoxImage.Information => MessageBoxImage.Information,
                WpfMessageBoxImage.Warning => MessageBoxImage.Warning,
                WpfMessageBoxImage.Exclamation => MessageBoxImage.Exclamation,
                WpfMessageBoxImage.Error => MessageBoxImage.Error,
                WpfMessageBoxImage.Stop => MessageBoxImage.Stop,
                _ => MessageBoxImage.None
            };
            // None leaves the choice of default button to MessageBox.
            var defaultButton = defaultResult switch
            {
                WpfMessageBoxResult.OK => MessageBoxResult.OK,
                WpfMessageBoxResult.Cancel => MessageBoxResult.Cancel,
                WpfMessageBoxResult.Yes => MessageBoxResult.Yes,
                WpfMessageBoxResult.No => MessageBoxResult.No,
                _ => MessageBoxResult.None
            };

            var result = owner != null
                ? MessageBox.Show(owner, resourceString, caption, buttons, image, defaultButton)
                : MessageBox.Show(resourceString, caption, buttons, image, defaultButton);

            // Any result outside these four maps to None.
            return result switch
            {
                MessageBoxResult.OK => WpfMessageBoxResult.OK,
                MessageBoxResult.Cancel => WpfMessageBoxResult.Cancel,
                MessageBoxResult.Yes => WpfMessageBoxResult.Yes,
                MessageBoxResult.No => WpfMessageBoxResult.No,
                _ => WpfMessageBoxResult.None
            };
        }
    }
}
