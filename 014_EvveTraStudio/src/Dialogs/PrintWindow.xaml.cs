/*
 * Code-behind for the print dialog: it binds the dialog to its view model, closes when the view
 * model raises its close event, and keeps each "select all" checkbox in step with the checkboxes
 * of its list of tabs or attachments.
 */
using System.Linq;
using System.Windows;
using EvveTra.Studio.ViewModels.Print;

// ReSharper disable InconsistentNaming

namespace EvveTra.Studio.Dialogs
{
    public partial class PrintWindow
    {
        public PrintWindow(PrintWindowViewModel viewModel)
        {
            InitializeComponent();
            // Subscribing here lets the view model close this dialog without holding a reference
            // to the window.
            viewModel.CloseWindowCalled += CloseWindow;
            ViewModel = viewModel;
            DataContext = ViewModel;
        }

        public PrintWindowViewModel ViewModel { get; private set; }

        private void CloseWindow()
        {
            Close();
        }

        private void SelectAllTabs_OnClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true turns both false and the
            // indeterminate null state into "uncheck all".
            var checkBox = SelectAllTabs.IsChecked == true;
            
            // Relies on SchemaTabList holding only SchemaTab items; any other type throws an
            // InvalidCastException here.
            foreach (SchemaTab item in lstTabs.Items)
            {
                item.IsChecked = checkBox;
            }
        }

        private void SelectAllAttachments_OnClick(object sender, RoutedEventArgs e)
        {
            var checkBox = SelectAllAttachments.IsChecked == true;

            foreach (SchemaAttachment item in lstAttachments.Items)
            {
                item.IsChecked = checkBox;
            }
        }

        private void SelectSchema_OnClick(object sender, RoutedEventArgs e)
        {
            // Each single tab click recomputes the master box, so unticking any one tab clears
            // "select all", and ticking the last one sets it.
            SelectAllTabs.IsChecked = AllSchemasAreSelected();
        }
        private bool AllSchemasAreSelected()
        {
            // All returns true for an empty list, so with no tabs the master box is shown as
            // checked.
            return lstTabs.Items.Cast<SchemaTab>().All(item => item.IsChecked);
        }

        private void SelectAttachment_OnClick(object sender, RoutedEventArgs e)
        {
            SelectAllAttachments.IsChecked = AllAttachmentsAreSelected();
        }

        private bool AllAttachmentsAreSelected()
        {
            return lstAttachments.Items.Cast<SchemaAttachment>().All(item => item.IsChecked);
        }
    }
}
