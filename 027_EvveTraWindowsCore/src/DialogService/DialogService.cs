using System;
using System.Linq;
using System.Windows;

namespace EvveTra.Windows.Core.DialogService
{
    /// <summary>
    /// Finds the view through the DataTemplate whose DataType is the view model's type (or a base
    /// type): first in the application's resources, then in DialogTemplates.xaml of this assembly,
    /// which holds the views of the standard dialogs. The template's root must be an
    /// IDialogControl.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <summary>
        /// The URI must name this assembly and the file's path inside it; moving
        /// DialogTemplates.xaml means changing it.
        /// </summary>
        private static readonly ResourceDictionary OwnTemplates = new ResourceDictionary
        {
            Source = new Uri("/EvveTra.Windows.Core;component/src/DialogService/DialogTemplates.xaml", UriKind.Relative)
        };

        public bool? ShowDialog(IDialogViewModel viewModel) => ShowDialog(viewModel, false);

        public bool? ShowDialog(IDialogViewModel viewModel, bool modal)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // The window must be created on the UI thread. With no Application, Show runs on the
            // calling thread.
            var result = dispatcher == null || dispatcher.CheckAccess()
                ? Show(viewModel)
                : dispatcher.Invoke(() => Show(viewModel));

            // With modal set, false and null (closed without a result) both become an exception;
            // only true is returned.
            if (modal && result != true)
                throw new DialogServiceNegativeResultException(result);

            return result;
        }

        private static bool? Show(IDialogViewModel viewModel)
        {
            var control = CreateView(viewModel);
            control.DataContext = viewModel;

            var window = new Window
            {
                Title = viewModel.Title,
                Content = control,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
            };

            // The active window owns the dialog, else the main window.
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            // WPF does not let a window that has not yet been shown be an Owner, so such a window
            // is skipped and the dialog is centred on the screen.
            if (owner != null && owner.IsLoaded)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Set in Closed, so a deferred Close queued before the window closed does nothing.
            var closed = false;
            // Deferred, so a close asked for while the window is already closing (for example from
            // a Closing handler) does not throw.
            void Close() => window.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!closed)
                    window.Close();
            }));
            void OnViewModelCloseRequested(IDialogViewModel sender) => Close();

            viewModel.CloseRequested += OnViewModelCloseRequested;
            control.CloseRequested += Close;
            // The handlers are removed when the window closes, so a view model that outlives the
            // dialog keeps no reference to the window.
            window.Closed += (s, e) =>
            {
                closed = true;
                viewModel.CloseRequested -= OnViewModelCloseRequested;
                control.CloseRequested -= Close;
            };

            // ShowDialog blocks until the window closes. The result comes from the view model, not
            // from window.DialogResult.
            window.ShowDialog();
            return viewModel.DialogResult;
        }

        private static IDialogControl CreateView(IDialogViewModel viewModel)
        {
            // Walking the base types lets a template for a base view model serve derived ones; the
            // most derived type with a template wins.
            for (var type = viewModel.GetType(); type != null; type = type.BaseType)
            {
                var key = new DataTemplateKey(type);
                // Application resources are searched first, so the application can replace a
                // standard dialog's view. A key missing from OwnTemplates gives null.
                var template = Application.Current?.TryFindResource(key) as DataTemplate ?? OwnTemplates[key] as DataTemplate;
                if (template == null)
                    continue;

                // LoadContent builds a new view for every dialog.
                return template.LoadContent() as IDialogControl
                       ?? throw new InvalidOperationException($"The DataTemplate of {type.FullName} does not make an IDialogControl.");
            }

            throw new InvalidOperationException($"No DataTemplate maps {viewModel.GetType().FullName} to its dialog view.");
        }
    }
}
