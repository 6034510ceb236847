/*
 * Connects a Communicator and an InterfaceScanner to the UI. It mirrors the scanner's CAN
 * interfaces in a thread-safe observable list, tracks the interface the user picked, and starts or
 * stops the communicator through two commands. List and selection updates from scanner events are
 * run through the Dispatcher. Communicator state changes reach the view through a property
 * observer that re-raises IsOnline, IsOffline and related notifications. GoOnline uses whatever
 * SelectedInterface holds at that moment, and Dispose tears down the observer and then the
 * communicator.
 */
using EvveTra.Communication;
using EvveTra.Communication.Ports;
using EvveTra.Communication.Services;
using EvveTra.Windows.Core;
using EvveTra.Windows.Core.Commands;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvveTra.Studio.ViewModels
{
    public class CommunicatorViewModel : ViewModelBase, IDisposable
    {
        private readonly InterfaceScanner _interfaceScanner;
        private readonly ILogger<CommunicatorViewModel> _logger;
        private ICanInterfaceInfo _selectedInterface;
        private IDisposable _communicatorObserver;

        public event Action StatusChanged;

        public Communicator Communicator { get; private set; }
        public bool IsGetInterfacesInProgress { get; private set; }
        public int CanTapAddress => Communicator.CanTapAddress;
        public byte Address { get; private set; }

        public ICanInterfaceInfo CurrentInterface => Communicator.CurrentInterface;

        public ICanInterfaceInfo SelectedInterface
        {
            get => _selectedInterface;
            set
            {
                // There is no equality check, so every assignment logs and raises a notification,
                // even when the same interface is assigned again.
                _selectedInterface = value;
                _logger?.LogInformation($"SetSelectedInterface changed {value?.Description}");
                RaisePropertyChanged(nameof(SelectedInterface));
            }
        }

        /// <summary>
        /// Interface choice is open only while the communicator is stopped. All three flags read
        /// Communicator.IsStarted live and are re-notified together in Communicator_StatusChanged.
        /// </summary>
        public bool IsInterfaceSelectionEnabled => IsOffline;
        public bool IsOffline => !Communicator.IsStarted;
        public bool IsOnline => Communicator.IsStarted;

        public ThreadSafeObservableCollection<ICanInterfaceInfo> Interfaces { get; private set; }

        public ICommand GoOnlineCommand { get; private set; }
        public ICommand GoOfflineCommand { get; private set; }

        public CommunicatorViewModel(Communicator communicator, InterfaceScanner interfaceScanner, ILogger<CommunicatorViewModel> logger)
        {
            Communicator = communicator;
            _interfaceScanner = interfaceScanner;
            _logger = logger;
            // The CAN tap setting is read at program start; the Studio's EvveTra address when going online.
            communicator.CanTapAddress = Properties.Settings.Default.CanTapStartAdress;

            // The list is seeded with the scanner's interfaces at construction; later additions
            // and removals arrive through OnInterfacesChanged.
            Interfaces = new ThreadSafeObservableCollection<ICanInterfaceInfo>(interfaceScanner.Interfaces);
            _interfaceScanner.InterfacesChanged += OnInterfacesChanged;
            SetupCommands();
            SetupObservers();
            communicator.PropertyChanged += Communicator_PropertyChanged;
        }

        private void Communicator_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        { }

        public void GoOnline()
        {
            // The address and the interface are assigned before Start, so the start sees the
            // configured address and the selection made in the UI.
            Communicator.StudioEvveTraId = Properties.Settings.Default.StudioEvveTraAddress;
            Communicator.SetCurrentInterface(SelectedInterface);
            Communicator.Start();
        }

        public void GoOffline()
        {
            Communicator.Stop();
        }

        public void Dispose()
        {
            // The observer's handlers are detached before the communicator itself is disposed.
            _communicatorObserver.Dispose();
            Communicator.Dispose();
        }

        private void SetupCommands()
        {
            // Both commands report that they can always execute, so neither is disabled by its
            // command state.
            GoOnlineCommand = new RelayCommand(() => GoOnline(), () => true);
            GoOfflineCommand = new RelayCommand(() => GoOffline(), () => true);
        }

        private void SetupObservers()
        {
            // IsStarted triggers the full status refresh, while CanTapAddress and Address are
            // re-raised under the same names. The returned observer is kept so Dispose can detach
            // it.
            _communicatorObserver = PropertyObserverConfiguration<Communicator>.Create(Communicator)
                .RegisterHandler(c => c.IsStarted, c => Communicator_StatusChanged())
                .RegisterHandler(c => c.CanTapAddress, c => RaisePropertyChanged(nameof(CanTapAddress)))
                .RegisterHandler(c => c.Address, c => RaisePropertyChanged(nameof(Address)))
                .BuildObserver();
        }

        /// <summary>
        /// Selection updates here write _selectedInterface directly, skipping the setter's log and
        /// notification. One SelectedInterface and one CurrentInterface notification are raised at
        /// the end, whatever the action.
        /// </summary>
        private void OnInterfacesChanged(ICanInterfaceInfo canInterfaceInfo, InterfacesChangedAction action)
        {
            _logger?.LogInformation($"Interface changed detected {canInterfaceInfo?.Description}, action {action}");

            if (action == InterfacesChangedAction.Added)
            {
                Dispatcher.Invoke(() =>
                {
                    Interfaces.Add(canInterfaceInfo);
                    // While an interface is active, the selection follows it by Id and becomes
                    // null if no listed interface matches. Otherwise the newly added interface is
                    // selected only when nothing was selected yet.
                    if (CurrentInterface != null)
                    {
                        _selectedInterface = Interfaces.FirstOrDefault(i => i.Id == CurrentInterface.Id);
                    }
                    else if (_selectedInterface == null)
                    {
                        _selectedInterface = canInterfaceInfo;
                    }
                });
            }
            else if (action == InterfacesChangedAction.Removed)
            {
                // This is a reference comparison. Losing the active interface stops the
                // communicator and clears its interface before the list changes, so
                // CurrentInterface is null when the closing notifications run.
                if (Communicator.CurrentInterface == canInterfaceInfo)
                {
                    Communicator.Stop();
                    Communicator.SetCurrentInterface(null);
                }

                Dispatcher.Invoke(() =>
                {
                    // The selection is read before removal. If it had the removed Id and other
                    // interfaces remain, the first remaining one is chosen; otherwise the
                    // selection is left as it was.
                    var currentlySelected = _selectedInterface;
                    Interfaces.Remove(canInterfaceInfo);
                    if (currentlySelected != null && currentlySelected.Id == canInterfaceInfo.Id && Interfaces.Any())
                    {
                        _selectedInterface = Interfaces.FirstOrDefault();
                    }
                });
            }

            RaisePropertyChanged(nameof(SelectedInterface));
            RaisePropertyChanged(nameof(CurrentInterface));
        }

        private void Communicator_StatusChanged()
        {
            // The work is queued at Background priority without waiting, so the IsStarted handler
            // returns at once. StatusChanged subscribers run on the dispatcher after the property
            // notifications.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                RaisePropertyChanged(nameof(IsOffline));
                RaisePropertyChanged(nameof(IsOnline));
                RaisePropertyChanged(nameof(IsInterfaceSelectionEnabled));
                RaisePropertyChanged(nameof(CurrentInterface));
                OnStatusChanged();
            }), DispatcherPriority.Background);
        }

        private void OnStatusChanged()
        {
            StatusChanged?.Invoke();
        }
    }
}
