/*
 * Uses the insert-snippet settings model as its data context and ends with DialogResult true from
 * Insert or false from Cancel, closing the window either way.
 */
using System.Windows;
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.Features.InsertSnippet
{
    public partial class SettingsWindow : InfrastructureWindow
    {
        public SettingsWindow(SettingsWindowModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        private void InsertButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
