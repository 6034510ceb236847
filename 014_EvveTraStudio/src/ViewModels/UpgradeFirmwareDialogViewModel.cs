/*
 * Lists the units found on the active communicator and upgrades the selected ones to the newest
 * firmware available for their type. A DeviceScanner raises DevicesChanged for each found device,
 * and each added device becomes a row in Units on the dispatcher thread. Adding a row re-runs
 * auto-selection and the duplicate-ID check. The user's selection then drives the commands.
 * Starting an upgrade groups the selected units by unit type and starts one FirmwareUpgrader task
 * per group. Progress callbacks update the matching rows, and the UpgradeInProgress flag gates
 * every command except Cancel until all tasks finish.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EvveTra.Can.J1939;
using EvveTra.Communication.Services;
using EvveTra.Infrastructure.Threading;
using EvveTra.Studio.Core;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.Model;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Switching.Services.Devices;
using EvveTra.Switching.Services.Firmware;
using EvveTra.Windows.Core;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using EvveTra.Wpf.Controls.Alerts;
using Microsoft.Extensions.Logging;

namespace EvveTra.Studio.ViewModels
{
    public class UpgradeFirmwareDialogViewModel : ViewModelBase, IDialogViewModel, IDisposable
    {
        public event DialogCloseRequested? CloseRequested;

        /// <summary>
        /// Backing field for UpgradeInProgress; only the property setter raises change notification
        /// and refreshes the commands.
        /// </summary>
        public bool _upgradeInProgress;
        private FirmwareUpgradeableUnitViewModel _currentUnit;
        /// <summary>
        /// When true, the next AutoSelectUnits resets every row's selection to CanBeAutoSelected;
        /// after that run, only rows that are not up to date are re-selected, so manual choices on
        /// current units survive later additions.
        /// </summary>
        private bool _autoSelectUnitsOnNextLoad;
        /// <summary>
        /// A new source is created for each upgrade run, so AbortUpgrade does nothing before the
        /// first run.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private readonly bool _doPreLoadUnits;
        private readonly InterfaceScanner _interfaceScanner;
        private readonly DeviceScanner _deviceScanner;
        /// <summary>
        /// Guards the Clear in ReloadUnits and the Add for scanner-found units; PopulateUnits adds
        /// without it.
        /// </summary>
        private readonly ReaderWriterLockSlim _unitsSlimLock = new ReaderWriterLockSlim();
        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<UpgradeFirmwareDialogViewModel>();
        private readonly Firmware[] _firmwares;
        private readonly IDialogService _dialogService;

        /*
         * Based on the currently active communicator, this ViewModel will find and list all units that can possibly be updated.
         * Then provides a List of Units, their firmware availability and a way to start the Upgrade process for any number of
         * Said Units.
         */
        public UpgradeFirmwareDialogViewModel(CommunicatorViewModel communicator,
                                              InterfaceScanner interfaceScanner,
                                              Firmware[] firmwares,
                                              IDialogService dialogService,
                                              bool doPreLoadUnits = true)
        {
            Communicator = communicator;
            _interfaceScanner = interfaceScanner;
            _firmwares = firmwares;
            _dialogService = dialogService;
            _doPreLoadUnits = doPreLoadUnits;

            // Only devices and sensors are scanned; units appear only through DevicesChanged after
            // a Refresh.
            _deviceScanner = new DeviceScanner(communicator.Communicator,
                                               new List<DeviceCategoryFilter>
                                               {
                                                   DeviceCategoryFilter.Device,
                                                   DeviceCategoryFilter.Sensor
                                               });

            // The last entry is taken as the current firmware; an empty array leaves it null, and
            // CurrentFirmwareVersion then shows "-".
            CurrentFirmware = firmwares.LastOrDefault();

            _autoSelectUnitsOnNextLoad = true;
            Units = new ThreadSafeObservableCollection<FirmwareUpgradeableUnitViewModel>();
            // CurrentUnit is still null here; the setter pushes later selections into this item.
            UnitUpgradeInformationItem = new UnitUpgradeInformationViewModel(CurrentUnit, CurrentFirmware);
            _deviceScanner.DevicesChanged += DeviceScanner_DevicesChanged;
            SetUpCommands();
        }

        public static string CurrentFirmwareVersionLabelText => UpgradeFirmwareDialogRes.CurrentFirmwareVersionLabelText;

        public string CurrentFirmwareVersion => CurrentFirmware?.Version ?? "-";

        public string Title => UpgradeFirmwareDialogRes.WindowTitleText;

        public bool? DialogResult { get; set; }

        public ObservableCollection<Alert> Alerts { get; set; } = new ObservableCollection<Alert>();

        public FirmwareUpgradeableUnitViewModel CurrentUnit
        {
            get => _currentUnit;
            set
            {
                Set(() => CurrentUnit, ref _currentUnit, value);
                // Keeps the information panel on the same unit as the list selection.
                UnitUpgradeInformationItem.Unit = value;
            }
        }

        public bool UpgradeEnabled
        {
            get
            {
                // If there is an upgrade in progress or no units have been selected, then, do not allow a new upgrade
                return !UpgradeInProgress && Units.Any(u => u.IsSelected);
            }
        }

        public bool UpgradeInProgress
        {
            get => _upgradeInProgress;
            private set
            {
                _upgradeInProgress = value;

                RaisePropertyChanged(nameof(UpgradeInProgress));
                // Commands gated on !UpgradeInProgress re-query CanExecute here, so the buttons
                // disable as soon as an upgrade starts.
                Dispatcher.ReEvaluateCanExecute();
            }
        }

        public ThreadSafeObservableCollection<FirmwareUpgradeableUnitViewModel> Units { get; private set; }

        public UnitUpgradeInformationViewModel UnitUpgradeInformationItem { get; private set; }

        public RelayCommand UpgradeFirmwareCommand { get; private set; }

        public RelayCommand DeselectAllUnitsCommand { get; private set; }

        public RelayCommand SelectAllUnitsCommand { get; private set; }

        public RelayCommand ReloadUnitsCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public ICommand SelectItemCommand { get; private set; }

        public CommunicatorViewModel Communicator { get; }

        public Firmware CurrentFirmware { get; }

        public void Initialize()
        {
            // With preloading off, the list stays empty until InitUnits or a reload.
            if (_doPreLoadUnits)
                LoadUnits();
        }

        public void AbortUpgrade()
        {
            if (_cancellationTokenSource is not null)
                _cancellationTokenSource.Cancel();
        }

        // need this if view model allows direct selection of units, rather than automatic preselection
        public void InitUnits(IEnumerable<UnitFirmwareInformation> units)
        {
            PopulateUnits(units.ToArray());
        }

        public void Dispose()
        {
            _deviceScanner.Dispose();
        }

        private void SetUpCommands()
        {
            UpgradeFirmwareCommand = new RelayCommand(DoUpgradeFirmware, () => UpgradeEnabled);
            DeselectAllUnitsCommand = new RelayCommand(DeselectAllUnits, () => !UpgradeInProgress);
            SelectAllUnitsCommand = new RelayCommand(SelectAllUnits, () => !UpgradeInProgress);
            ReloadUnitsCommand = new RelayCommand(ReloadUnits, () => !UpgradeInProgress);
            // Cancel has no CanExecute, so it stays available during an upgrade.
            CancelCommand = new RelayCommand(AbortUpgrade);
            SelectItemCommand = new RelayCommand<FirmwareUpgradeableUnitViewModel>(u => CurrentUnit = u);
        }

        private async void DoUpgradeFirmware()
        {
            _logger?.LogDebug("Upgrade Firmware");
            try
            {
                // Set before the downgrade prompt, so the commands are disabled while the prompt
                // is open; declining returns through finally, which clears the flag again.
                UpgradeInProgress = true;
                var selectedUnits = Units.Where(x => x.IsSelected).ToArray();
                if (selectedUnits.Any(x => x.WillBeDowngraded))
                {
                    var confirmationDialog = StandardDialogViewModel.CreateMessageBoxDialog(UpgradeFirmwareDialogRes.DowngradeUnitsWarningText, "Yes", "No", UpgradeFirmwareDialogRes.DowngradeUnitsWarningTitle);
                    var result = _dialogService.ShowDialog(confirmationDialog);

                    if (result != true)
                        return;
                }

                var updateTasks = new List<Task<IEnumerable<FirmwareUpgradeState>>>();
                _cancellationTokenSource = new CancellationTokenSource();

                // Each unit type is upgraded by one call covering all its units. For example, two
                // selected units of type A and one of type B give two tasks, and the A task
                // carries both units.
                var unitTypeGroups = selectedUnits.GroupBy(u => u.Unit.UnitType.Id);
                foreach (var unitTypeGroup in unitTypeGroups)
                {
                    // The firmware comes from the first unit of the group, so every unit in a
                    // group gets that unit's newest firmware.
                    var firmware = unitTypeGroup.First().UnitInformation.NewestFirmware;
                    var unitType = firmware.UnitTypes.First(u => u.Id == unitTypeGroup.Key);
                    var firmwarePath = firmware.FirmwarePath + "/" + unitType.BinaryFileInfo.Name;

                    var parameters = new FirmwareUpgradeParameters { FirmwareFilePath = firmwarePath, ProductCode = unitTypeGroup.Key };

                    foreach (var unit in unitTypeGroup)
                    {
                        parameters.AddUnit(unit.NmeaAddress, unit.Id);
                    }

                    var reconnector = new StudioInterfaceReconnector(Communicator.Communicator, _interfaceScanner);
                    var task = FirmwareUpgrader.UpgradeFirmware(parameters, Communicator.Communicator, _cancellationTokenSource.Token, reconnector, state =>
                    {
                        // Rows are matched on both NMEA address and ID, because units of one type
                        // can share an ID, as DetectDuplicateUnits allows for.
                        var unit = Units.First(u => u.NmeaAddress == state.NmeaDestinationAddress && u.Id == state.EvvetraDestinationId);
                        unit.UpgradeProgress = state.StepProgress;
                        unit.UpgradeStep = state.Step;
                        unit.UpgradeFailed = state.Failed;
                        // A unit counts as busy until it either fails or reaches Success.
                        unit.UpgradeInProgress = !state.Failed && state.Step != FirmwareUpgradeStep.Success;
                    });

                    updateTasks.Add(task);
                }

                await Task.WhenAll(updateTasks);
            }
            catch (Exception)
            {
                // Any exception cancels the shared token, stopping the other groups' tasks. The
                // exception is swallowed, so nothing about it is reported from here.
                AbortUpgrade();
            }
            finally
            {
                UpgradeInProgress = false;
            }
        }

        private void LoadUnits()
        {
            _deviceScanner.Refresh();
            // Re-arms full auto-selection for units found by this scan.
            _autoSelectUnitsOnNextLoad = true;
        }

        private void ReloadUnits()
        {
            // Clears the list before rescanning, so it is rebuilt only from scanner events.
            _unitsSlimLock.DoWrite(() => Units.Clear());
            LoadUnits();
        }

        private void DeselectAllUnits()
        {
            foreach (var vm in Units)
                vm.IsSelected = false;
        }

        private void SelectAllUnits()
        {
            // Works on a copy, so RemoveAll below changes only which rows get selected, not Units.
            var selectableUnits = Units.ToList();
            // Isolated-bootload units are left out only when mixed with normal ones. With three
            // normal units and one isolated unit, three are selected and the user is told. With
            // only isolated units, all of them stay eligible.
            if (selectableUnits.Any(u => u.Settings.RequiresIsolatedBootloading))
            {
                if (selectableUnits.Any(u => !u.Settings.RequiresIsolatedBootloading))
                {
                    selectableUnits.RemoveAll(u => u.Settings.RequiresIsolatedBootloading);
                    NotifyOfIsolatedBootloadUnitsDeselection();
                }
            }

            // Rows that cannot be auto-selected, such as ID-collision rows, are never selected by
            // this command.
            selectableUnits.RemoveAll(x => x.CanBeAutoSelected is false);
            selectableUnits.ForEach(u => u.IsSelected = true);
        }

        private void AutoSelectUnits()
        {
            foreach (var vm in Units)
            {
                if (_autoSelectUnitsOnNextLoad || vm.IsUpToDate == false)
                    vm.IsSelected = vm.CanBeAutoSelected;
            }

            _autoSelectUnitsOnNextLoad = false;

            // The focused row prefers upgradable units, then selected ones, then alphabetical
            // order; an empty list sets null.
            CurrentUnit = Units.OrderByDescending(u => u.IsUpgradable).ThenByDescending(u => u.IsSelected).ThenBy(u => u.Name).FirstOrDefault();
            RaisePropertyChanged(nameof(UpgradeEnabled));
            Dispatcher.ReEvaluateCanExecute();
        }

        private void DeviceScanner_DevicesChanged(DeviceInfo deviceInfo, DeviceScannerAction action)
        {
            _logger?.LogInformation($"Unit change detected, action {action}, unit {deviceInfo}");
            // Removals and other actions are only logged; a vanished unit's row stays listed until
            // a reload.
            if (action != DeviceScannerAction.Added)
                return;

            OnNewUnitFound(deviceInfo);
        }

        private void OnNewUnitFound(DeviceInfo deviceInfo)
        {
            // Only firmwares that contain this device's product code are given to its row.
            var productFirmwares = _firmwares
                                  .Where(x => x.UnitTypes.Any(t => t.Id == deviceInfo.ProductCode))
                                  .ToArray();

            try
            {
                var unit = deviceInfo.ToUnit(_firmwares);

                // The collection, alerts and selection are changed on the dispatcher captured at
                // construction rather than on the scanner's thread.
                Dispatcher.Invoke(() =>
                {
                    // Alerts are cleared before each re-check, so collision alerts always reflect
                    // the current list.
                    Alerts.Clear();
                    var ufi = new UnitFirmwareInformation(unit, productFirmwares);
                    var vm = new FirmwareUpgradeableUnitViewModel(ufi, this);
                    _unitsSlimLock.DoWrite(() => Units.Add(vm));

                    AutoSelectUnits();
                    DetectDuplicateUnits();
                });
            }
            catch
            {
                // An exception will be thrown when no firmware information is available
                return;
            }
        }

        private void PopulateUnits(UnitFirmwareInformation[] units)
        {
            // An empty input returns before auto-selection, so the selection state and the
            // CurrentUnit are left unchanged.
            if (units.Any() is false)
                return;

            foreach (var ufi in units.OrderBy(ufi => ufi.Unit.Name).ThenBy(ufi => ufi.Unit.Id))
            {
                var vm = new FirmwareUpgradeableUnitViewModel(ufi, this);
                Units.Add(vm);
            }

            AutoSelectUnits();
            DetectDuplicateUnits();
        }

        private void DetectDuplicateUnits()
        {
            // Every member of a shared-ID group is flagged, not only the extras. For example, IDs
            // 5, 5 and 7 flag both 5s.
            var duplicatedUnits = Units.GroupBy(u => u.Id)
                                       .Where(ug => ug.Count() > 1)
                                       .SelectMany(ug => ug.Select(u => u)).ToArray();

            if (duplicatedUnits.Any())
                OnUnitIdCollisionDetected(duplicatedUnits);
        }

        private void OnUnitIdCollisionDetected(IEnumerable<FirmwareUpgradeableUnitViewModel> units)
        {
            foreach (var unit in units)
            {
                var alert = new Alert(AlertType.Error, string.Format(UpgradeFirmwareDialogRes.UnitIDCollisionDetectedErrorText, unit.Name));
                // The action passes all colliding units, including those with other IDs, to the
                // set-ID dialog, then rebuilds the list so the new IDs are read back.
                alert.AddAction(UpgradeFirmwareDialogRes.OpenSetUnitIdsDialogText, () =>
                {
                    _dialogService.ShowDialog(new SetUnitIdWindow.SetUnitIdWindowViewModel(_firmwares, Communicator, units.Select(fuu => fuu.Unit)));
                    ReloadUnits();
                });
                Alerts.Add(alert);

                // Deselected and flagged so these units are excluded from the upgrade until their
                // IDs are changed.
                unit.IsSelected = false;
                unit.UnitIdCollisionDetected = true;
            }
        }

        internal void NotifyOfIsolatedBootloadUnitSelection()
        {
            var dialog = StandardDialogViewModel.CreateMessageBoxDialog(UpgradeFirmwareDialogRes.IsolatedBootloadUnitSelectionNotification_Message, "OK", "Cancel",
                                                                        UpgradeFirmwareDialogRes.IsolatedBootloadUnitSelectionNotification_Title);
            // The dialog result is ignored, so OK and Cancel have the same effect.
            _dialogService.ShowDialog(dialog);
        }

        internal void NotifyOfIsolatedBootloadUnitsDeselection()
        {
            var dialog = StandardDialogViewModel.CreateMessageBoxDialog(UpgradeFirmwareDialogRes.IsolatedBootloadUnitsDeselectionNotification_Message, "OK", "Cancel",
                                                                       UpgradeFirmwareDialogRes.IsolatedBootloadUnitsDeselectionNotification_Title);
            // Shown by SelectAllUnits after it has already dropped the isolated units; the answer
            // does not change that selection.
            _dialogService.ShowDialog(dialog);
        }
    }
}
