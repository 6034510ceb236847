/*
 * Drives the unset-master dialog: it scans the bus for units, lists those that are system masters
 * and lets the user send an unset-master request to one of them. A DeviceScanner limited to units
 * is created in the constructor, started by Initialize and stopped by OnWindowClosing. Each Add it
 * reports is handled on the dispatcher, matched to a firmware by product code and turned into an
 * UnsetMasterUnitViewModel. Both commands are disabled while IsBusy is set, and Units is written
 * under a reader/writer lock.
 */
using EvveTra.Communication;
using EvveTra.Communication.Messages;
using EvveTra.Studio.Services;
using EvveTra.Switching.Services;
using EvveTra.Switching.Services.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using EvveTra.Switching.Services.Devices;
using EvveTra.Studio.Core;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.Model;
using DeviceInfo = EvveTra.Switching.Services.Devices.DeviceInfo;
using IDialogViewModel = EvveTra.Windows.Core.DialogService.IDialogViewModel;
using DialogCloseRequested = EvveTra.Windows.Core.DialogService.DialogCloseRequested;
using UnitType = EvveTra.Studio.Model.UnitType;
using EvveTra.Infrastructure.Threading;
using EvveTra.Wpf.Controls.Alerts;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core.Commands;

namespace EvveTra.Studio.ViewModels.UnsetMaster
{
    public class UnsetMasterDialogViewModel : ViewModelBase, IDialogViewModel, IDisposable
    {
        private readonly Communicator _communicator;
        private readonly IEnumerable<Model.Unit> _units;
        private readonly IEnumerable<Firmware> _firmwares;
        private readonly DeviceScanner _deviceScanner;
        /// <summary>
        /// Guards Units for the writes in AddUnit and ReloadUnits and for the count read in
        /// GetUnitName.
        /// </summary>
        private readonly ReaderWriterLockSlim _unitsSlimLock = new ReaderWriterLockSlim();
        private readonly LoadingUnitIdUnitViewModel _luiuvm = new LoadingUnitIdUnitViewModel();

        private ViewModelBase _selectedTemplate;
        private readonly List<IDisposable> _setUnitIdVmObservers;

        public event DialogCloseRequested CloseRequested;

        public bool? DialogResult { get; set; }
        public string Title { get; set; } = CommonRes.UnsetMasterTitle;
        public ObservableCollection<Alert> Messages { get; set; } = new ObservableCollection<Alert>();
        public ObservableCollection<UnsetMasterUnitViewModel> Units { get; set; } = new ObservableCollection<UnsetMasterUnitViewModel>();


        public ViewModelBase SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                if (_selectedTemplate == value)
                    return;

                _selectedTemplate = value;
                RaisePropertyChanged(() => SelectedTemplate);
            }
        }

        public ICommand UnsetMasterCommand { get; private set; }

        public ICommand ReloadUnitsCommand { get; private set; }

        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<UnsetMasterDialogViewModel>();

        /// <summary>
        /// No change notification is raised. The commands see a new value only when their
        /// CanExecute is re-evaluated, as happens in UnsetMaster's finally block.
        /// </summary>
        public bool IsBusy { get; private set; }

        private readonly object _addUnitLock = new object();

        public UnsetMasterDialogViewModel(IEnumerable<Firmware> firmwares,
            CommunicatorViewModel communicator,
            IEnumerable<Model.Unit> units)
        {
            _units = units;
            _communicator = communicator.Communicator;
            _firmwares = firmwares;

            ReloadUnitsCommand = new RelayCommand(ReloadUnits, () => !IsBusy);
            UnsetMasterCommand = new RelayCommand<UnsetMasterUnitViewModel>(unit => this.UnsetMaster(unit),
                u => !IsBusy);

            _deviceScanner = new DeviceScanner(_communicator, new List<DeviceCategoryFilter>() { DeviceCategoryFilter.Units});
            _setUnitIdVmObservers = new List<IDisposable>();

            SelectedTemplate = _luiuvm;
            _deviceScanner.DevicesChanged += DeviceScanner_DevicesChanged;
        }

        public void Initialize()
        {
            _deviceScanner.Start();
        }

        public void Dispose()
        {
            _deviceScanner.Dispose();
            GC.SuppressFinalize(this);
        }

        private void DeviceScanner_DevicesChanged(DeviceInfo scannerResult, DeviceScannerAction action)
        {
            _logger?.LogInformation("Unit change detected, action {action}, unit {scannerResult}",
                action, scannerResult);

            if (action == DeviceScannerAction.Add)
            {
                OnNewUnitFound(scannerResult);
            }
        }

        private async Task UnsetMaster(UnsetMasterUnitViewModel unit)
        {
            // Cleared first so the dialog shows only the outcome of this attempt.
            Messages.Clear();

            // The studio's own id is sent as the service id. The selected unit's id and NMEA
            // address identify the master to unset.
            var unsetMasterParameters = new UnsetMasterParameters()
            {
                ServiceEvveTraId = _communicator.StudioEvveTraId,
                MasterEvveTraId = unit.Id,
                MasterNmeaAddress = unit.Address
            };

            try
            {
                IsBusy = true;

                // Runs with CancellationToken.None, so the request can't be cancelled from the
                // dialog. Only ServiceExecutionException is turned into a failure alert.
                await MasterConfigurator.UnsetMaster(unsetMasterParameters, _communicator, CancellationToken.None);

                Messages.Add(new Alert(AlertType.Success, "Unset master succeeded!"));
            }
            catch (ServiceExecutionException)
            {
                Messages.Add(new Alert(AlertType.Failure, "Failed to unset master. Reload units and try again"));
            }
            finally
            {
                IsBusy = false;
                Dispatcher.ReEvaluateCanExecute();
            }
        }

        private void ReloadUnits()
        {
            // Clearing the list, disposing the observers and showing the loading template all
            // happen before Refresh, so units reported by the new scan are added to an empty list.
            _unitsSlimLock.DoWrite(() => Units.Clear());

            _setUnitIdVmObservers.ForEach(o => o.Dispose());
            _setUnitIdVmObservers.Clear();

            SelectedTemplate = _luiuvm;
            _deviceScanner.Refresh();
        }

        private void OnNewUnitFound(DeviceInfo deviceInfo)
        {
            // Work is queued to the dispatcher, where Units is changed, and the lock keeps two
            // additions from interleaving.
            Dispatcher.BeginInvoke(() =>
            {
                lock (_addUnitLock)
                {
                    _logger?.LogInformation("About to add new unit {deviceInfo}", deviceInfo);

                    // Of the firmwares that list this product code, the last one in the given
                    // order is used. A device with no matching firmware or unit type is dropped
                    // without a message.
                    var firmwares = _firmwares.Where((x) => x.UnitTypes.Any(t => t.Id == deviceInfo.ProductCode)).ToArray();
                    var firmware = firmwares.LastOrDefault();

                    if (firmware == null)
                        return;

                    var type = firmware.UnitTypes.SingleOrDefault(ut => ut.Id == deviceInfo.ProductCode);

                    if (type == null)
                        return;

                    // The new view model gets a copy of the unit type rather than the instance
                    // held by the firmware.
                    var globalType = (UnitType)type.Clone();

                    var newUnit = new UnsetMasterUnitViewModel(deviceInfo, globalType, _firmwares);

                    if (newUnit.IsSystemMaster)
                    {
                        AddUnit(newUnit);
                        RaisePropertyChanged(nameof(Units));
                    }
                }
            });
        }

        private string GetUnitName(uint serial, UnitType type)
        {
            // A known project unit with the same serial supplies its own name. _units may be null,
            // in which case the fallback below is used.
            var unit = _units?.FirstOrDefault(x => x.Serial == serial);

            if (unit != null)
                return unit.Name;

            // Example: if two units of that type are already listed, a new one is named "<type
            // name> (2)". If none are listed, it gets just the type name.
            var count = _unitsSlimLock.DoRead(() => Units.Count(x => x.UnitType == type));

            if (count > 0)
                return $"{type.Name} ({count})";

            return type.Name;
        }

        internal void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Detaching the handler before Stop means later scanner reports no longer reach
            // OnNewUnitFound once the window is closing.
            _deviceScanner.DevicesChanged -= DeviceScanner_DevicesChanged;
            _deviceScanner.Stop();
        }

        private void AddUnit(UnsetMasterUnitViewModel unit)
        {
            // The name is computed before the unit is added, so the new unit doesn't count itself.
            unit.UnitName = GetUnitName(unit.Serial, unit.UnitType);
            _unitsSlimLock.DoWrite(() => Units.Add(unit));

            _logger?.LogInformation("Unit added {unit}", unit);

        }
    }
}
