/*
 * Dialog window titled after its data context's type on load; OK closes it with a true result.
 */
using System.Windows;

namespace EvveTra.Studio.Controls
{
    public partial class CreateInstance
    {
        public CreateInstance() => InitializeComponent();

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must be set before the window loads, because a null DataContext throws
            // here.
            Title = $"Create {DataContext.GetType().Name}";
        }
    }
}
