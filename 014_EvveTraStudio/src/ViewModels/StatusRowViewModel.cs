/*
 * Backs the status row. It shows the communicator's connection state and addresses, and keeps a
 * newest-first list of notifications. Notifications come from two sources: NotificationMessage on
 * the event aggregator and CommunicationErrorOccurred on the communicator. Both go through
 * AddNotification, which stores the item, raises NotificationAdded and shows an alert dialog for
 * errors. A property observer on the communicator re-raises change notifications for the status
 * properties derived from it, and Dispose releases that observer.
 */
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Infrastructure.Threading;
using EvveTra.Windows.Core;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using EvveTra.Communication;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace EvveTra.Studio.ViewModels
{
    public class StatusRowViewModel : ViewModelBase, IDisposable
    {
        NotificationInformationItemViewModel _notificationInformationItemViewModel;
        IDisposable _communicatorObserver;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Raised after the notification has been inserted, on whichever thread added it.
        /// </summary>
        public event Action<NotificationInformationItemViewModel> NotificationAdded;

        /// <summary>
        /// this is the communicator used by Studio to communiceted with various devices.
        /// </summary>
        public Communicator Communicator { get; private set; }

        /// <summary>
        /// Not assigned anywhere inside this class; it changes only through the public setter,
        /// which always raises a change.
        /// </summary>
        public NotificationInformationItemViewModel PopUpNotification
        {
            get
            {
                return _notificationInformationItemViewModel;
            }
            set
            {
                _notificationInformationItemViewModel = value;
                RaisePropertyChanged(nameof(PopUpNotification));
            }
        }

        public Visibility NotificationsVisibility
        {
            get
            {
                // Re-evaluated on every collection change through Notifications_CollectionChanged,
                // so clearing the list hides it.
                return Notifications.Any() ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string ConnectionStatus
        {
            get
            {
                // Picks the resource key by nameof, so the text comes from the Online or Offline
                // entry depending on whether the communicator is started.
                return Resources.StatusBarRes.ResourceManager.GetString(Communicator.IsStarted ? nameof(StatusBarRes.Online) : nameof(StatusBarRes.Offline));
            }
        }

        public byte NmeaAddress
        {
            get
            {
                // These address getters read the communicator live; their change notifications
                // come from the handlers in SetupObservers.
                return Communicator.Address;
            }
        }

        public byte EvveTraAddress
        {
            get
            {
                return Communicator.StudioEvveTraId;
            }
        }

        public int CanTapAddress
        {
            get
            {
                return Communicator.CanTapAddress;
            }
        }

        public ICommand ClearNotificationsCommand { get; private set; }

        public ThreadSafeObservableCollection<NotificationInformationItemViewModel> Notifications { get; } = new ThreadSafeObservableCollection<NotificationInformationItemViewModel>();
        /// <summary>
        /// Taken as a write lock around each insertion in AddNotification.
        /// </summary>
        readonly System.Threading.ReaderWriterLockSlim _notificationsLock = new System.Threading.ReaderWriterLockSlim();

        public StatusRowViewModel(Communicator communicator, IEventAggregator eventAggregator, IDialogService dialogService)
        {
            Communicator = communicator;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            // Event aggregator messages carry their own severity and optional title, unlike
            // communicator errors.
            _eventAggregator.Subscribe<NotificationMessage>(LogErrorLogMessage);
            Communicator.CommunicationErrorOccurred += Communicator_CommunicationErrorOccurred;
            Notifications.CollectionChanged += Notifications_CollectionChanged;
            ClearNotificationsCommand = new RelayCommand(() => ClearNotifications(), () => true);
            SetupObservers();
        }

        private void SetupObservers()
        {
            // Each handler maps one communicator property to the status property built from it.
            // The returned observer is kept so Dispose can detach it.
            _communicatorObserver = PropertyObserverConfiguration<Communicator>.Create(Communicator)
                .RegisterHandler(c => c.IsStarted, c =>
                {
                    RaisePropertyChanged(nameof(ConnectionStatus));
                })
                .RegisterHandler(c => c.StudioEvveTraId, c =>
                {
                    RaisePropertyChanged(nameof(EvveTraAddress));
                })
                .RegisterHandler(c => c.Address, c =>
                {
                    RaisePropertyChanged(nameof(NmeaAddress));
                })
                .RegisterHandler(c => c.CanTapAddress, c =>
                {
                    RaisePropertyChanged(nameof(CanTapAddress));
                })
                .BuildObserver();
        }

        /// <summary>
        /// Add a notification to this view model and makes sure that the notification event for error is raised.
        /// </summary>
        /// <param name="message">The notification message.</param>
        /// <param name="severity">The notification severity.</param>
        /// <param name="exception">The exception to log.</param>
        /// <param name="title">The optional notification title.</param>
        private void AddNotification(string message, Severity severity, Exception exception, string title = "")
        {
            // A title is put on its own line above the message; for example title "Sync" and
            // message "Failed" give "Sync\r\nFailed". With a title but an empty message, the
            // combined text is not empty, so the exception fallback does not apply.
            var notification = new NotificationInformationItemViewModel(string.IsNullOrEmpty(title) ? message : title + "\r\n" + message, severity, exception);
            _notificationsLock.DoWrite(() =>
            {
                // Inserting at index 0 keeps the newest notification first.
                Notifications.Insert(0, notification);
            });
            // Raised outside the lock, so listeners do not run while it is held.
            NotificationAdded?.Invoke(notification);

            // Only Error notifications open a dialog; warnings and lower severities are just
            // listed.
            if (severity == Severity.Error) //display error messages as a message box.
            {
                // The dialog shows the bare message, with the title or CommonRes.Error as its
                // caption. Dispatcher.Invoke runs the call on the UI thread and waits for it to
                // return.
                Dispatcher.Invoke(() => _dialogService.ShowDialog(StandardDialogViewModel.CreateAlertDialog(message, string.IsNullOrEmpty(title) ? CommonRes.Error : title, "Ok"), false));
            }
        }

        /// <summary>
        /// Clears the notifications.
        /// </summary>
        private void ClearNotifications()
        {
            Notifications.Clear();
        }

        private void LogErrorLogMessage(NotificationMessage message)
        {
            AddNotification(message.Message, message.Severity, message.Exception, message.Title);
        }

        void Communicator_CommunicationErrorOccurred(string message, Exception ex)
        {
            // Communication errors are always logged as warnings, so they never open the alert
            // dialog.
            AddNotification(message, Severity.Warning, ex);
        }

        void Notifications_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(NotificationsVisibility));
        }


        public void Dispose()
        {
            // Detaches the communicator property observer created in SetupObservers.
            _communicatorObserver.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
