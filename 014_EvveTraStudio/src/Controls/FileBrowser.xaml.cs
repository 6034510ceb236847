/*
 * Shows the file browser view and starts loading its view model each time a FileBrowserViewModel
 * becomes the data context. A mouse press that does not land directly on a list item clears the
 * selection, and every press moves focus to the list.
 */
using EvveTra.Studio.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for FileBrowser.xaml
    /// </summary>
    public partial class FileBrowser : UserControl
    {
        public FileBrowser()
        {
            InitializeComponent();

            this.DataContextChanged += OnDataContectChanged;
        }

        private async void OnDataContectChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = this.DataContext as FileBrowserViewModel;

            if (vm != null)
            {
               // The handler returns at the first incomplete await, so the UI is not blocked while
               // Initialize runs.
               await vm.Initialize();
            }
        }

        private void NodeItems_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var ht = VisualTreeHelper.HitTest(this, e.GetPosition(this));

            // Only a hit whose own type is exactly ListBoxItem keeps the current selection.
            if (ht.VisualHit.GetType() != typeof(ListBoxItem))
            {
                NodeItems.UnselectAll();
            }
            
            NodeItems.Focus();
        }
    }
}
