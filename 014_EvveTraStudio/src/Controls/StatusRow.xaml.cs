/*
 * Shows a status row that pops up a short-lived notification bubble for each new notification from
 * its view model, and opens an error list on demand. When the data context becomes a
 * StatusRowViewModel, the control subscribes to its NotificationAdded event and replays the
 * notifications it already holds. Each notification not yet marked Displayed is marked, and Info,
 * Warning or Error ones are shown in WarningPopup. A System.Timers timer closes the popup after
 * 8000 ms, going back to the UI thread through the Dispatcher. Unloading the control disposes the
 * view model.
 */
using System;
using EvveTra.Studio.Core;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.Windows;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EvveTra.Studio.Properties;
using EvveTra.Studio.ViewModels.Resources;
using Microsoft.Extensions.DependencyInjection;
using Semver;
using Button = System.Windows.Controls.Button;
using ExtensionMethods = EvveTra.Studio.HelpClasses.ExtensionMethods;
using EventAggregator = EvveTra.Studio.Core.EventAggregator;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for StatusRow.xaml
    /// </summary>
    public partial class StatusRow
    {
        public const double WarningPopupDurationMs = 8000.0;

        public Timer WarningPopupTimer { get; private set; }

        public StatusRow()
        {
            InitializeComponent();

            DataContextChanged += StatusRow_DataContextChanged;

            // The timer is created here but only runs once a notification starts it; after that,
            // with the default AutoReset, Elapsed fires every 8000 ms, and each time it sets
            // IsOpen to false.
            WarningPopupTimer = new Timer(WarningPopupDurationMs);
            WarningPopupTimer.Elapsed += WarningPopupTimer_Elapsed;

            Unloaded += StatusRow_Unloaded;
        }


        public StatusRowViewModel ViewModel
        {
            get { return DataContext as StatusRowViewModel; }
        }

        private void ClosePopUpButtonClick(object sender, RoutedEventArgs e)
        {
            ErrorListPopup.IsOpen = false;
        }

        private void StatusRow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other data context, null included, is ignored, and earlier subscriptions are
            // left as they are.
            if (!(DataContext is StatusRowViewModel viewModel))
                return;


            // Each change to a view model adds one more subscription; replaying the existing
            // notifications relies on the Displayed flag so none pops up twice.
            viewModel.NotificationAdded += new System.Action<NotificationInformationItemViewModel>(this.OnNotificationAdded);
            foreach (var notification in viewModel.Notifications)
            {
                OnNotificationAdded(notification);
            }
        }

        private void WarningPopupTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so the popup is closed through the
            // Dispatcher and not directly.
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                WarningPopup.IsOpen = false;
            }));
        }

        private void ErrorStatusItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ErrorListPopup.IsOpen = true;
        }

        private void OnNotificationAdded(NotificationInformationItemViewModel notification)
        {
            if (notification.Displayed)
                return;

            // we set display even if its not the main window so that even if the window was in background when it got the notification, we wont show the notification again when the window is focused.
            notification.Displayed = true;

            // Critical notifications are marked displayed but never pop up; a severity outside the
            // enum throws.
            switch (notification.Severity)
            {
                case EventAggregator.Severity.Info:
                case EventAggregator.Severity.Warning:
                case EventAggregator.Severity.Error:
                    // BeginInvoke queues the UI work, so this handler can be called from a thread
                    // other than the UI thread.
                    Dispatcher.BeginInvoke((System.Action)(() =>
                    {
                        ViewModel.PopUpNotification = notification;
                        WarningPopup.IsOpen = true;
                        // start count down until close
                        WarningPopupTimer.Stop();
                        // Stopping before starting restarts the full interval: a notification
                        // arriving 5 s after the previous one keeps the popup open until 8 s after
                        // the newer one.
                        WarningPopupTimer.Start();
                        WarningPopup.Visibility = Visibility.Visible;
                    }));

                    break;
                case EventAggregator.Severity.Critical:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        private void WarningPopup_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking toggles the popup, but the timer keeps running, so a popup reopened this
            // way can still be closed by the next Elapsed.
            WarningPopup.IsOpen = !WarningPopup.IsOpen;
        }

        private void StatusRow_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as StatusRowViewModel)?.Dispose();
        }
    }
}
