using System.Windows;
using EvveTra.Studio.ViewModels.InfoWindow;

namespace EvveTra.Studio.Windows.InfoWindow
{
    /// <summary>
    /// A modeless "please wait" window showing the view model's message; the main window closes it.
    /// </summary>
    public partial class InfoWindow : Window
    {
        public InfoWindow(InfoWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
