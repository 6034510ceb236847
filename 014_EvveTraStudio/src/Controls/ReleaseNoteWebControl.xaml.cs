/*
 * Shows release notes as an HTML string in a WebBrowser, taken from a ReleaseNoteWebViewModel set
 * as DataContext, and renders it again whenever the view model raises a change for
 * ReleaseNoteContent. After each page load and on each control resize, the browser is sized to its
 * parent control minus 20 in each dimension. A click on a link whose path is "loadmore" stays on
 * the page and runs the view model's view-all command instead.
 */
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core.DialogService;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace EvveTra.Studio.Controls
{
    using Math = System.Math;
    /// <summary>
    /// Interaction logic for ReleaseNoteWebControl.xaml
    /// </summary>
    public partial class ReleaseNoteWebControl : UserControl, IDialogControl
    {
        public ReleaseNoteWebControl()
        {
            InitializeComponent();
            DataContextChanged += ReleaseNoteWebControl_DataContextChanged;
        }

        /// <summary>
        /// The browser shows the view model's release-note HTML, and again each time it is
        /// reloaded (for example after "view all").
        /// </summary>
        private void ReleaseNoteWebControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ReleaseNoteWebViewModel viewModel)
            {
                viewModel.PropertyChanged += (s, args) =>
                {
                    if (args.PropertyName == nameof(ReleaseNoteWebViewModel.ReleaseNoteContent))
                    {
                        // Dispatcher.Invoke runs the navigation on the UI thread, since the change
                        // notification may be raised from another thread and the browser must be
                        // used from its own.
                        Dispatcher.Invoke(() => ShowReleaseNotes(viewModel));
                    }
                };
                ShowReleaseNotes(viewModel);
            }
        }

        private void ShowReleaseNotes(ReleaseNoteWebViewModel viewModel)
        {
            // Null content leaves whatever page the browser already shows.
            if (viewModel.ReleaseNoteContent != null)
            {
                ReleaseNoteBrowser.NavigateToString(viewModel.ReleaseNoteContent);
            }
        }


        public event DialogControlCloseRequestedDelegate? CloseRequested;

        private void ReleaseNoteBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            var browser = sender as WebBrowser;
            if(browser != null)
            {
                RefreshReleaseNoteBrowserSize(browser);
            }
        }

        private void RefreshReleaseNoteBrowserSize(WebBrowser browser)
        {
            // Resizing happens only when the browser's logical parent is a Control; a panel parent
            // such as a Grid leaves its size unchanged.
            Control? browserParent = browser?.Parent as Control;
            if (browserParent != null)
            {
                // Math.Abs keeps the size non-negative for small parents: a parent 15 wide gives 5
                // rather than -5, which Width would reject.
                browser.Width = Math.Abs(browserParent.ActualWidth - 20);
                browser.Height = Math.Abs(browserParent.ActualHeight - 20);
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshReleaseNoteBrowserSize(ReleaseNoteBrowser);

        }

        private void ReleaseNoteBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            var releaseNoteViewModel = this.DataContext as ReleaseNoteWebViewModel;
            if (releaseNoteViewModel != null)
            {
                // The path must equal "loadmore" exactly; cancelling keeps the current document,
                // so the link acts as a button.
                if (e.Uri?.AbsolutePath == "loadmore")
                {
                    releaseNoteViewModel.ViewAllReleaseNotesCommand.Execute(null);
                    e.Cancel = true;
                }
            }
        }
    }
}
