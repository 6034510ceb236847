/*
 * Runs a dialog that lists scanned console and switch devices, lets the user propose new IDs for
 * them and writes those IDs. Scanner Add events create rows on the dispatcher, and Update events
 * refresh the address and Id of existing rows. Each row's ProposedCanAddress is watched so that
 * collisions are recomputed, and saving is enabled only when rows changed and nothing collides.
 * Units is shared between the dispatcher and scanner callbacks and is guarded by a reader/writer
 * lock. Initialize must be called to start scanning, and OnWindowClosing unsubscribes from and
 * stops the scanner.
 */
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Communication;
using EvveTra.Infrastructure.Threading;
using EvveTra.Studio.Model;
using EvveTra.Switching.Services.Devices;
using EvveTra.Studio.Core;
using EvveTra.Switching.Services.EvveTraId;
using EvveTra.Wpf.Controls.Alerts;
using EvveTra.Windows.Core;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace EvveTra.Studio.ViewModels.SetUnitIdWindow;

public class SetUnitIdWindowViewModel : ViewModelBase, IDialogViewModel, IDisposable
{
    public event DialogCloseRequested? CloseRequested;

    public bool? DialogResult { get; set; }

    public string Title { get; set; } = Resources.CommonRes.ConfigureEvveTraIdsTitle;

    public ObservableCollection<Alert> Messages { get; set; } = new ObservableCollection<Alert>();

    public ObservableCollection<SetUnitIdUnitViewModel> Units { get; set; } = new ObservableCollection<SetUnitIdUnitViewModel>();

    public ViewModelBase SelectedTemplate
    {
        get { return _selectedTemplate; }
        set
        {
            if (_selectedTemplate == value)
            {
                return;
            }
            _selectedTemplate = value;
            RaisePropertyChanged(() => SelectedTemplate);
        }
    }

    public ICommand SaveIDsCommand { get; private set; }

    public ICommand ReloadUnitsCommand { get; private set; }

    /// <summary>
    /// The setter raises a change even when the value is unchanged. UpdatedHasCollision sets it to
    /// a warning or to null.
    /// </summary>
    public Alert? CollisionAlert
    {
        get { return this._collisionAlert; }
        private set
        {
            this._collisionAlert = value;
            RaisePropertyChanged(nameof(this.CollisionAlert));
        }
    }

    /// <summary>
    /// The reload command's can-execute lambda reads this field each time it is queried, so
    /// assigning it after the command is built still takes effect.
    /// </summary>
    private readonly bool _reloadPossible;
    private readonly Communicator _communicator;
    /// <summary>
    /// Project units, used only to name a scanned device that has a matching serial.
    /// </summary>
    private readonly IEnumerable<Unit> _units;
    private readonly IEnumerable<Firmware> _firmwares;
    private readonly DeviceScanner _deviceScanner;

    private ViewModelBase _selectedTemplate = null!;
    private Alert? _collisionAlert;

    /// <summary>
    /// Holds one property observer per row; ReloadUnits disposes and clears them together with the
    /// rows.
    /// </summary>
    private readonly List<IDisposable> _setUnitIdVmObservers;
    private readonly ReaderWriterLockSlim _unitsSlimLock = new();
    /// <summary>
    /// Placeholder template that is shown at construction and restored on every reload.
    /// </summary>
    private readonly LoadingUnitIdUnitViewModel _luiuvm = new LoadingUnitIdUnitViewModel();
#pragma warning disable CA2254
    private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<SetUnitIdWindowViewModel>();
#pragma warning restore CA2254
    private readonly object _addUnitLock = new();

    public SetUnitIdWindowViewModel(IEnumerable<Firmware> firmwares, CommunicatorViewModel communicator, IEnumerable<Unit> units)
    {
        this._units = units;
        this._communicator = communicator.Communicator;
        this._firmwares = firmwares;

        this.ReloadUnitsCommand = new RelayCommand(ReloadUnits, () => _reloadPossible);
        // SaveIds runs without being awaited, and EvaluateIsValid decides whether the command can
        // execute.
        this.SaveIDsCommand = new RelayCommand(() => _ = SaveIds(), EvaluateIsValid);
        this._deviceScanner = new DeviceScanner(_communicator, new List<DeviceCategoryFilter> { DeviceCategoryFilter.Console, DeviceCategoryFilter.Switch });
        this._setUnitIdVmObservers = new List<IDisposable>();
        this._reloadPossible = true;

        this.SelectedTemplate = _luiuvm;

        // The handler is attached here, but nothing arrives until Initialize starts the scanner.
        this._deviceScanner.DevicesChanged += DeviceScanner_DevicesChanged;
    }

    public void Initialize()
    {
        this._deviceScanner.Start();
    }

    public void Dispose()
    {
        this._deviceScanner.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only Add and Update actions are handled; for any other action the event is only logged.
    /// </summary>
    private void DeviceScanner_DevicesChanged(DeviceInfo scannerResult, DeviceScannerAction action)
    {
        this._logger?.LogInformation("Unit change detected, action {action}, unit {scannerResult}", action, scannerResult);

        switch (action)
        {
            case DeviceScannerAction.Add:
                OnNewUnitFound(scannerResult);
                break;
            case DeviceScannerAction.Update:
                // Updates are marshalled to the dispatcher and applied under the write lock,
                // matching rows by serial. A device with no row is ignored, and a missing ID is
                // stored as 0.
                Dispatcher.BeginInvoke(() =>
                {
                    this._unitsSlimLock.DoWrite(() =>
                    {
                        var existingRow = Units.FirstOrDefault(u => u.Serial == scannerResult.SerialNumber);
                        if(existingRow is not null)
                        {
                            existingRow.Address = (byte)scannerResult.NmeaAddress;
                            existingRow.Id = scannerResult.EvvetraId ?? 0;
                        }
                    });
                }, Array.Empty<object>());
                break;
        }
    }

    private async Task SaveIds()
    {
        this.Messages.Clear();
        this.CollisionAlert = null;

        // Only rows whose proposed address differs from their current Id are sent; for example, a
        // row with Id 5 and proposal 5 is skipped. The array fixes that set for both loops below.
        SetUnitIdUnitViewModel[] units = _unitsSlimLock.DoRead(() => Units.Where(u => u.ProposedCanAddress != u.Id)).ToArray();

        foreach (var unit in units)
        {
            unit.ActionStep.Status = new ActionStepStatusViewModel(ActionStepStatus.InProgress);
        }

        var configurationParameter = new EvveTraIdConfiguratorParameters
        {
            ServiceEvveTraId = this._communicator.StudioEvveTraId,
            ContinueOnError = true
        };

        foreach (var unit in units)
        {
            configurationParameter.AddUnit(unit.ProposedCanAddress, unit.Serial, unit.UnitType.Id, unit.Address);
        }

        // No cancellation is possible, and progress is reported per unit through
        // OnProgressChanged.
        await EvveTraIdConfigurator.Configure(configurationParameter, this._communicator, CancellationToken.None, this.OnProgressChanged);

        // Fresh device data then arrives as Update events, which DeviceScanner_DevicesChanged
        // applies to the rows.
        this._deviceScanner.RequestUpdates();
    }

    /// <summary>
    /// The row is looked up by serial number first and by source address only when no serial is
    /// reported; a status matching no row is dropped. On success the row's Id becomes its proposal,
    /// so it no longer counts as changed in EvaluateIsValid.
    /// </summary>
    private void OnProgressChanged(EvveTraIdConfiguratorStatus status)
    {
        Dispatcher.BeginInvoke(() =>
        {
            SetUnitIdUnitViewModel? unit = null;
            if (status.CurrentUnitSerialNumber.HasValue)
            {
                unit = this._unitsSlimLock.DoRead(() => Units.FirstOrDefault(u => u.Serial == status.CurrentUnitSerialNumber.Value));
            }
            else if (status.CurrentUnitSourceAddress.HasValue)
            {
                unit = this._unitsSlimLock.DoRead(() => Units.FirstOrDefault(u => u.Address == status.CurrentUnitSourceAddress.Value));
            }

            if (unit is null)
            {
                return;
            }

            if (!status.CurrentUnitWriteFailed)
            {
                unit.ActionStep.Status = new ActionStepStatusViewModel(ActionStepStatus.Completed);
                unit.HasChanged = false;
                unit.Id = unit.ProposedCanAddress;
                Messages.Add(new Alert(AlertType.Success, string.Format(Resources.SetUnitIdWindowRes.Success, unit.UnitName, unit.Id)));
            }
            else
            {
                unit.ActionStep.Status = new ActionStepStatusViewModel(ActionStepStatus.Failed);
                Messages.Add(new Alert(AlertType.Failure, string.Format(Resources.SetUnitIdWindowRes.Failed, unit.UnitName)));
            }
        }, Array.Empty<object>());

    }

    /// <summary>
    /// All rows, messages and observers are cleared and the placeholder is restored before Refresh,
    /// so the list is rebuilt from the Add events that follow.
    /// </summary>
    private void ReloadUnits()
    {
        this.CollisionAlert = null;
        this.Messages.Clear();
        this._unitsSlimLock.DoWrite(this.Units.Clear);
        this._setUnitIdVmObservers.ForEach(o => o.Dispose());
        this._setUnitIdVmObservers.Clear();
        this.SelectedTemplate = _luiuvm;

        this._deviceScanner.Refresh();
    }

    /// <summary>
    /// Work runs on the dispatcher under _addUnitLock. When several firmwares list the product
    /// code, the last one is used, and its unit type is cloned so that each row gets its own copy.
    /// </summary>
    private void OnNewUnitFound(DeviceInfo deviceInfo)
    {
        Dispatcher.BeginInvoke(() =>
        {
            lock (this._addUnitLock)
            {
                this._logger?.LogInformation("About to add new unit {deviceInfo}", deviceInfo);
                Firmware[] firmwares = this._firmwares.Where(x => x.UnitTypes.Any(t => t.Id == deviceInfo.ProductCode)).ToArray();

                Firmware? firmware = firmwares.LastOrDefault();
                if (firmware is null)
                {
                    // This should never happen.
                    return;
                }

                UnitType? type = firmware.UnitTypes.SingleOrDefault(ut => ut.Id == deviceInfo.ProductCode);
                if (type is null)
                {
                    // This should never happen.
                    return;
                }

                var unitType = (UnitType)type.Clone();

                // Changing the ID is blocked only for product code 200 with a version from 2051400
                // to 2051460 inclusive. For example, code 200 at version 2051430 gives false,
                // while code 201 at any version gives true.
                var idChangeAllowed = deviceInfo.ProductCode != 200 // Is not EB200
                                      || deviceInfo.ProductVersion < 2051400 // Is before 2051400
                                      || deviceInfo.ProductVersion > 2051460; // Is after 2051460

                var unit = new SetUnitIdUnitViewModel(deviceInfo, unitType)
                {
                    IdCanBeChanged = idChangeAllowed,
                };

                this.AddUnit(unit);
                this.UpdatedHasCollision();
                this.RaisePropertyChanged(nameof(Units));
            }
        }, Array.Empty<object>());
    }

    /// <summary>
    /// A project unit with the same serial gives the name. Otherwise the name is the type name,
    /// with the count of rows whose UnitType equals type appended when that count is positive; for
    /// example, two such rows give "Name (2)".
    /// </summary>
    private string GetUnitName(uint serial, UnitType type)
    {
        var unitWithSerial = this._units?.FirstOrDefault(x => x.Serial == serial);
        if (unitWithSerial is not null)
        {
            return unitWithSerial.Name;
        }
        
        var existingUnitsOfType = this._unitsSlimLock.DoRead(() => this.Units.Count(x => x.UnitType == type));
        if (existingUnitsOfType <= 0)
        {
            return type.Name;
        }
        return $"{type.Name} ({existingUnitsOfType})";
    }

    internal void OnWindowClosing(object sender, CancelEventArgs e)
    {
        this._deviceScanner.DevicesChanged -= DeviceScanner_DevicesChanged;
        this._deviceScanner.Stop();
    }

    /// <summary>
    /// The name is computed before the row is added, so the first row of a type gets the plain type
    /// name. The observer re-runs the collision check whenever ProposedCanAddress changes.
    /// </summary>
    private void AddUnit(SetUnitIdUnitViewModel unit)
    {
        unit.UnitName = this.GetUnitName(unit.Serial, unit.UnitType);
        this._unitsSlimLock.DoWrite(() => Units.Add(unit));

        var propertyObserver = PropertyObserverConfiguration<SetUnitIdUnitViewModel>
            .Create(unit)
            .RegisterHandler(c => c.ProposedCanAddress, _ => this.UpdatedHasCollision())
            .BuildObserver();
        this._setUnitIdVmObservers.Add(propertyObserver);

        this._logger?.LogInformation("Unit added {unit}", unit);
    }

    /// <summary>
    /// Rows are grouped by proposed address, and each row in a group of more than one is flagged.
    /// For example, proposals 10, 10 and 12 flag the first two rows, and the warning alert is shown
    /// while any row is flagged.
    /// </summary>
    private void UpdatedHasCollision()
    {
        var groupedUnits = this._unitsSlimLock.DoRead(() => Units.GroupBy(u => u.ProposedCanAddress));

        foreach (var proposedUnitAddress in groupedUnits)
        {
            foreach (var item in proposedUnitAddress)
            {
                item.HasCollision = proposedUnitAddress.Count() > 1;
            }
        }

        var units = this._unitsSlimLock.DoRead(() => Units.ToArray());
        this.CollisionAlert = units.Any(u => u.HasCollision) ? new Alert(AlertType.Warning, Resources.SetUnitIdWindowRes.Collision) : null;
    }

    /// <summary>
    /// Saving is allowed only when no row collides and at least one row's proposal differs from its
    /// Id, so an empty list gives false.
    /// </summary>
    private bool EvaluateIsValid()
    {
        return _unitsSlimLock.DoRead(() =>
                !Units.Any(u => u.HasCollision) && Units.Any(u => u.ProposedCanAddress != u.Id)
        );
    }
}
