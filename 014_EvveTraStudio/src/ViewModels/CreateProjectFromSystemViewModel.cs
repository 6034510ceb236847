/*
 * Drives the dialog that builds a project from units found by a device scan. A DeviceScanner
 * limited to the power distribution, smart breaker and smart stream categories reports devices.
 * Each added or updated device is posted to the UI dispatcher and matched to a unit type in the
 * active firmware by product code. The row is then added to Units, or it replaces the row with the
 * same serial number. Initialize starts the scan, OnWindowClosing unsubscribes and stops it, and
 * CreateProject turns the selected rows into model units for the project manager before closing.
 */
using EvveTra.Can.J1939;
using EvveTra.Infrastructure.Threading;
using EvveTra.Studio.Services;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using EvveTra.Wpf.Controls.Alerts;
using GalaSoft.MvvmLight;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using EvveTra.Studio.Core;
using EvveTra.Switching.Services.Devices;
using DeviceInfo = EvveTra.Switching.Services.Devices.DeviceInfo;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Communication;

namespace EvveTra.Studio.ViewModels
{
    public class CreateProjectFromSystemViewModel : ViewModelBase, IDialogViewModel, IDisposable
    {
        #region Private Fields

        private readonly bool _reloadPossible;
        private readonly IFirmwareManager _firmwareManager;
        private readonly ProjectManager _projectManager;

        /// <summary>
        /// Guards Units between readers and writers. The separate _addUnitLock serialises whole
        /// add-or-replace steps so that the serial-number lookup and the write cannot interleave.
        /// </summary>
        private readonly ReaderWriterLockSlim _unitsSlimLock = new ReaderWriterLockSlim();
        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<CreateProjectFromSystemViewModel>();

        private readonly Communicator _communicator;
        private readonly DeviceScanner _unitScannerService;
        private readonly object _addUnitLock = new object();
        /// <summary>
        /// Sets what the next ToggleSelectAll applies to every row. It starts true and flips after
        /// each call, so calls alternate between select all and deselect all regardless of
        /// individual checkboxes.
        /// </summary>
        private bool _toggleDoSelect = true;

        #endregion

        #region Constructors

        public CreateProjectFromSystemViewModel(IFirmwareManager firmwareManager, ProjectManager projectManager , CommunicatorViewModel communicator)
        {
            _firmwareManager = firmwareManager;
            _projectManager = projectManager;
            _communicator = communicator.Communicator;

            _unitScannerService = new DeviceScanner(_communicator, new List<DeviceCategoryFilter>()
            {
                DeviceCategoryFilter.PowerDistribution,
                DeviceCategoryFilter.SmartBreaker,
                DeviceCategoryFilter.SmartStream
            });
            _unitScannerService.DevicesChanged += DeviceScanner_DevicesChanged;

            _reloadPossible = true;
            SetupCommands();
        }

        /// <summary>
        /// Results arrive only after this call, not from construction alone.
        /// </summary>
        public void Initialize()
        {
            // scan for units
            _unitScannerService.Start();
        }

        #endregion

        #region Properties

        public string Title { get; set; } = CommonRes.CreateProjectFromSystemTitle;

        public bool? DialogResult { get; set; }

        public ObservableCollection<Alert> Messages { get; set; } = new ObservableCollection<Alert>();

        public ICommand CreateProjectCommand { get; private set; }

        public ICommand ToggleSelectAllCommand { get; private set; }

        public ObservableCollection<CreateProjectFromSystemUnitViewModel> Units { get; set; } = new ObservableCollection<CreateProjectFromSystemUnitViewModel>();

        public ICommand ReloadUnitsCommand { get; private set; }

        #endregion

        #region Events

        public event DialogCloseRequested CloseRequested;

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Disposes the scanner; unsubscribing and stopping happen separately in OnWindowClosing.
        /// </summary>
        public void Dispose()
        {
            _unitScannerService.Dispose();

            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Methods

        private void DeviceScanner_DevicesChanged(DeviceInfo scannerResult, DeviceScannerAction action)
        {
            _logger?.LogInformation("Unit change detected, action {action}, unit {scannerResult}", action, scannerResult);
            // Only additions and updates change Units. Any other action is only logged, so its row
            // stays listed.
            if (action == DeviceScannerAction.AddedOrUpdated)
            {
                OnNewUnitFound(scannerResult);
            }
        }

        private void SetupCommands()
        {
            ReloadUnitsCommand = new RelayCommand(ReloadUnits, () => _reloadPossible);
            CreateProjectCommand = new RelayCommand(CreateProject);
            ToggleSelectAllCommand = new RelayCommand(ToggleSelectAll);
        }

        private void CreateProject()
        {
            Messages.Clear();

            // Select is deferred, so ToUnit runs against the active firmware while
            // CreateProjectFromUnits enumerates the selected rows.
            IEnumerable<Model.Unit> units = _unitsSlimLock.DoRead(() => Units.Where(u => u.IsSelected))
                .Select(u => u.DeviceInfo.ToUnit(_firmwareManager.ActiveFirmwareBundle.Firmware));

            _projectManager.CreateProjectFromUnits(units);

            DialogResult = true;
            CloseRequested?.Invoke(this);
        }

        private void ReloadUnits()
        {
            Messages.Clear();
            // Rows are cleared before Refresh, so devices reported again are added as new rows
            // instead of replacing old ones.
            _unitsSlimLock.DoWrite(() => Units.Clear());
            _unitScannerService.Refresh();
        }

        private void ToggleSelectAll()
        {
            _unitsSlimLock.DoRead(() =>
            {
                foreach (var unit in Units)
                {
                    unit.IsSelected = _toggleDoSelect;
                }

                _toggleDoSelect = !_toggleDoSelect;
            });
        }

        private void OnNewUnitFound(DeviceInfo deviceInfo)
        {
            // Posting to the application dispatcher makes every Units change run on the
            // dispatcher's thread, whatever thread raised the scanner event.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (_addUnitLock)
                {
                    _logger?.LogInformation($"About to add new unit {deviceInfo}");
                    // SingleOrDefault returns null when no firmware unit type has this product
                    // code, and the device is then ignored. It throws if more than one unit type
                    // matches.
                    var firmwareUnit = _firmwareManager.ActiveFirmwareBundle.Firmware.UnitTypes.SingleOrDefault(ut => ut.Id == deviceInfo.ProductCode);
                    if (firmwareUnit == null)
                    {
                        return;
                    }

                    // Each row gets the result of Clone rather than the firmware's own unit type
                    // instance.
                    var unitType = (Model.UnitType)firmwareUnit.Clone();
                    var unitVm = new CreateProjectFromSystemUnitViewModel(deviceInfo, unitType);
                    // A device already listed with the same serial number is replaced in place.
                    // Its IsSelected value is carried over, so an update does not undo the user's
                    // choice.
                    var existing = _unitsSlimLock.DoRead(() => Units.FirstOrDefault(u => u.SerialNumber == deviceInfo.SerialNumber));
                    if (existing != null)
                    {
                        unitVm.IsSelected = existing.IsSelected;
                        _unitsSlimLock.DoWrite(() => { Units[Units.IndexOf(existing)] = unitVm; });
                    }
                    else
                    {
                        AddUnit(unitVm);
                    }

                    RaisePropertyChanged(nameof(Units));
                }
            }));
        }

        #endregion

        internal void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Unsubscribing before Stop means no later scanner event can queue more dispatcher
            // work for the closing window.
            _unitScannerService.DevicesChanged -= DeviceScanner_DevicesChanged;
            _unitScannerService.Stop();
        }

        private void AddUnit(CreateProjectFromSystemUnitViewModel unit)
        {
            _unitsSlimLock.DoWrite(() => Units.Add(unit));
            _logger?.LogInformation("Unit added {unit}", unit);
        }

        #endregion
    }
}
