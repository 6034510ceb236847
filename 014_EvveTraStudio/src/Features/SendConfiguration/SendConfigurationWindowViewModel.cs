using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using EvveTra.Communication;
using EvveTra.Communication.Ports;
using EvveTra.Communication.Services;
using EvveTra.Studio.Commands;
using EvveTra.Studio.Core;
using EvveTra.Studio.Features.SendConfiguration.Warnings;
using EvveTra.Studio.Model;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Switching.Services.Configuration;
using EvveTra.Switching.Services.Devices;
using EvveTra.Switching.Services.EvveTraId;
using EvveTra.Switching.Services.NetList;
using EvveTra.Windows.Core;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using EvveTra.Wpf.Controls.Alerts;
using Microsoft.Extensions.Logging;

namespace EvveTra.Studio.Features.SendConfiguration
{
    /// <summary>
    /// Matches the project's units to the units found on the bus, shows the warnings of the
    /// matching, and sends the configuration: the matched units get the project's ids, a master on
    /// the bus that is not the project's master is unset, and the project's net list goes to the
    /// master unit.
    /// </summary>
    public class SendConfigurationWindowViewModel : ViewModelBase, IDialogViewModel, IDisposable
    {
        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<SendConfigurationWindowViewModel>();
        private readonly CommunicatorViewModel _communicator;
        private readonly InterfaceScanner _interfaceScanner;
        private readonly IDialogService _dialogService;
        private readonly List<Firmware> _firmwares;
        private readonly DeviceScanner _deviceScanner;
        private bool _sendInProgress;

        public event DialogCloseRequested CloseRequested;

        public string Title { get; set; } = SendConfigurationWindowRes.WindowTitleText;

        public bool? DialogResult { get; set; }

        public ProjectViewModel ProjectModel { get; }

        public MatchUnitsUnitCollectionViewModel SystemUnitCollection { get; } = new MatchUnitsUnitCollectionViewModel();

        public MatchUnitsUnitCollectionViewModel ProjectUnitCollection { get; } = new MatchUnitsUnitCollectionViewModel();

        public ThreadSafeObservableCollection<MatchingUnitPairViewModel> MatchedUnitPairs { get; } = new ThreadSafeObservableCollection<MatchingUnitPairViewModel>();

        public ObservableCollection<MatchWarningViewModel> Warnings { get; } = new ObservableCollection<MatchWarningViewModel>();

        public ObservableCollection<ActionStepViewModel> Steps { get; } = new ObservableCollection<ActionStepViewModel>();

        public ObservableCollection<Alert> Messages { get; } = new ObservableCollection<Alert>();

        public ICommand SendConfigurationCommand { get; }

        public ICommand ReloadUnitsCommand { get; }

        public ICommand CancelCommand { get; }

        public SendConfigurationWindowViewModel(ProjectViewModel project, CommunicatorViewModel communicator, InterfaceScanner interfaceScanner, IDialogService dialogService, List<Firmware> firmwares)
        {
            ProjectModel = project;
            _communicator = communicator;
            _interfaceScanner = interfaceScanner;
            _dialogService = dialogService;
            _firmwares = firmwares;

            // Only consoles and switches on the bus are reported.
            _deviceScanner = new DeviceScanner(_communicator.Communicator, new List<DeviceCategoryFilter> { DeviceCategoryFilter.Console, DeviceCategoryFilter.Switch });
            _deviceScanner.DevicesChanged += DeviceScanner_DevicesChanged;

            // The task is not awaited; SendConfiguration catches its own exceptions and reports
            // them in Messages.
            SendConfigurationCommand = new RelayCommand(() => _ = SendConfiguration(), CanSendConfiguration);
            // Reload and cancel are disabled while a send runs, so the lists and dialog stay put
            // until it ends.
            ReloadUnitsCommand = new RelayCommand(ReloadUnits, () => !_sendInProgress);
            CancelCommand = new RelayCommand(Cancel, () => !_sendInProgress);
        }

        /// <summary>
        /// The project's units are listed at once; the bus units arrive as the scanner finds them.
        /// </summary>
        public void Initialize()
        {
            ProjectUnitCollection.AddUnits(ProjectModel.Project.Units.Select(u => new MatchUnitsUnitViewModel(u, UnitSourceType.Project)));
            RefreshWarnings();
            _deviceScanner.Start();
        }

        public void Dispose()
        {
            _deviceScanner.DevicesChanged -= DeviceScanner_DevicesChanged;
            _deviceScanner.Dispose();
        }

        public void MatchUnits(MatchUnitsUnitViewModel first, MatchUnitsUnitViewModel second, bool showConflictNotification)
        {
            // Only a system unit and a project unit can form a pair; null or same-source pairs are
            // ignored.
            if (first == null || second == null || first.Source == second.Source)
            {
                return;
            }

            var result = Command(new MatchUnitsCommandHandler(new MatchUnitsCommand(first, second, showConflictNotification, this)));
            // The dialog shows only for a failed match whose command asked for the notice;
            // automatic matches pass false.
            if (!result.IsSuccessful && result.ShowConflictNotification)
            {
                _dialogService.ShowDialog(StandardDialogViewModel.CreateAlertDialog(
                    SendConfigurationWindowRes.UnitHardwareConflictsEncounteredText,
                    SendConfigurationWindowRes.UnitHardwareConflictsEncounteredTitle,
                    CommonRes.OK));
            }
        }

        /// <summary>
        /// A matched pair goes back to the lists it came from.
        /// </summary>
        public void UnmatchUnits(MatchingUnitPairViewModel pair)
        {
            // Both units become matchable again and return to their lists before warnings and
            // command states are refreshed.
            MatchedUnitPairs.Remove(pair);
            pair.SystemUnit.AllowMatch = true;
            pair.ProjectUnit.AllowMatch = true;
            SystemUnitCollection.Units.Add(pair.SystemUnit);
            ProjectUnitCollection.Units.Add(pair.ProjectUnit);
            RefreshWarnings();
            OnForceCanExecuteReEvaluationRequested();
        }

        /// <summary>
        /// Marks the units of the other list that the given unit can be matched with.
        /// </summary>
        public void RefreshMatchingUnits(MatchUnitsUnitViewModel unit)
        {
            if (unit == null)
            {
                return;
            }

            // Only units of the opposite source are marked, by compatibility with the given unit.
            var others = unit.Source == UnitSourceType.System ? ProjectUnitCollection : SystemUnitCollection;
            foreach (var other in others.Units)
            {
                other.AllowMatch = unit.IsCompatibleWith(other);
            }
            others.AllowDrop = true;
        }

        public void RefreshWarnings()
        {
            var warnings = Query(new MatchWarningsQueryHandler(new MatchWarningsQuery(
                MatchedUnitPairs,
                ProjectUnitCollection,
                SystemUnitCollection,
                ProjectModel.Project.Units.Any(u => u.IsProjectStandAloneMaster),
                SystemUnitCollection.UnitsAll.Any(u => u.Unit.IsSystemStandAloneMaster))));

            // Cleared and refilled so the bound collection stays the same instance.
            Warnings.Clear();
            foreach (var warning in warnings)
            {
                Warnings.Add(warning);
            }
        }

        public void OnForceCanExecuteReEvaluationRequested()
        {
            Dispatcher.ReEvaluateCanExecute();
        }

        /// <summary>
        /// Asked when a matched project unit has another serial number than the bus unit: on yes,
        /// the project unit takes the serial number of the unit on the bus.
        /// </summary>
        public void OnUnitSerialNumberOverwriteConfirmationRequested(MatchUnitsUnitViewModel projectUnit, MatchUnitsUnitViewModel systemUnit)
        {
            var dialog = StandardDialogViewModel.CreateMessageBoxDialog(
                SendConfigurationWindowRes.ProjectUnitSerialNumberOverwriteConfirmationDialogText,
                CommonRes.Yes,
                CommonRes.No,
                SendConfigurationWindowRes.ProjectUnitSerialNumberOverwriteConfirmationDialogTitle);

            // ShowDialog returns bool?; a null or false result leaves the serial number unchanged.
            if (_dialogService.ShowDialog(dialog) == true)
            {
                projectUnit.OverwriteSerialNumber = true;
                projectUnit.SerialNumber = systemUnit.SerialNumber;
                RefreshWarnings();
            }
        }

        private bool CanSendConfiguration()
        {
            // Sending needs no send running, a matched project master, and no error-level warning.
            return !_sendInProgress
                   && MatchedUnitPairs.Any(p => p.ProjectUnit.Unit.IsProjectMaster)
                   && Warnings.All(w => w.Level != MatchWarningLevel.Error);
        }

        private void DeviceScanner_DevicesChanged(DeviceInfo deviceInfo, DeviceScannerAction action)
        {
            // Only additions are handled; a unit that leaves the bus stays in the lists.
            if (action != DeviceScannerAction.Add)
            {
                return;
            }

            Unit unit;
            try
            {
                unit = deviceInfo.ToUnit(_firmwares);
            }
            catch (ApplicationException ex)
            {
                _logger?.LogInformation(ex, "Unit {deviceInfo} is not in the firmware", deviceInfo);
                return;
            }

            // The collections bound to the view are changed only on the dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A serial number already listed is ignored, so a repeated Add event adds no
                // second unit.
                if (SystemUnitCollection.UnitsAll.Any(u => u.SerialNumber == unit.Serial))
                {
                    return;
                }

                var systemUnit = new MatchUnitsUnitViewModel(unit, UnitSourceType.System) { AllowMatch = true };
                SystemUnitCollection.AddUnits(new[] { systemUnit });

                // A project unit with the bus unit's serial number is matched at once.
                var projectUnit = ProjectUnitCollection.Units.FirstOrDefault(p => p.SerialNumber == unit.Serial && p.IsCompatibleWith(systemUnit));
                if (projectUnit != null)
                {
                    MatchUnits(systemUnit, projectUnit, false);
                }

                RefreshWarnings();
                OnForceCanExecuteReEvaluationRequested();
            }));
        }

        private void ReloadUnits()
        {
            // Iterates a copy because UnmatchUnits removes each pair from MatchedUnitPairs.
            foreach (var pair in MatchedUnitPairs.ToList())
            {
                UnmatchUnits(pair);
            }
            // With the system list emptied, bus units come back only through later scanner Add
            // events.
            SystemUnitCollection.ClearUnits();
            Messages.Clear();
            Steps.Clear();
            _deviceScanner.Clear();
            _deviceScanner.Refresh();
            RefreshWarnings();
        }

        private void Cancel()
        {
            DialogResult = false;
            CloseRequested?.Invoke(this);
        }

        private async Task SendConfiguration()
        {
            // The flag is set before the re-evaluation so buttons are disabled for the whole send.
            _sendInProgress = true;
            OnForceCanExecuteReEvaluationRequested();
            Messages.Clear();
            Steps.Clear();

            var communicator = _communicator.Communicator;
            var writeIdsStep = new ActionStepViewModel(SendConfigurationWindowRes.WriteUnitIdsStepName);
            var unsetMasterStep = new ActionStepViewModel(SendConfigurationWindowRes.UnsetMasterStepName);
            var netListStep = new ActionStepViewModel(SendConfigurationWindowRes.NetListNotStartedStepName);
            Steps.Add(writeIdsStep);
            Steps.Add(unsetMasterStep);
            Steps.Add(netListStep);

            // CanSendConfiguration guarantees a matched project master, which First relies on.
            var masterPair = MatchedUnitPairs.First(p => p.ProjectUnit.Unit.IsProjectMaster);
            try
            {
                // Ids are written first because the net list step addresses the master by its
                // project id, which it has on the bus only after WriteUnitIds. A failing step
                // stops all later ones.
                await WriteUnitIds(communicator, writeIdsStep);
                await UnsetOtherMasters(communicator, masterPair, unsetMasterStep);
                await SendNetList(communicator, masterPair, netListStep);

                Messages.Add(new Alert(AlertType.Success, $"{SendConfigurationWindowRes.NetListTransferedSucessfully} {masterPair.ProjectUnit.DisplayText}"));
                DialogResult = true;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Send configuration failed");
                // Every step not completed is marked failed, including ones never started.
                foreach (var step in Steps.Where(s => s.Status.Status != ActionStepStatus.Completed))
                {
                    step.SetStatus(ActionStepStatus.Failed);
                }
                Messages.Add(new Alert(AlertType.Error, $"{SendConfigurationWindowRes.NetListTransferFailed} {masterPair.ProjectUnit.DisplayText} {ex.Message}"));
            }
            finally
            {
                // Runs on success and failure, so the commands are re-enabled either way.
                _sendInProgress = false;
                OnForceCanExecuteReEvaluationRequested();
            }
        }

        /// <summary>
        /// The units on the bus take the ids of the project units they are matched with.
        /// </summary>
        private async Task WriteUnitIds(Communicator communicator, ActionStepViewModel step)
        {
            step.SetStatus(ActionStepStatus.InProgress);
            // Only pairs whose ids differ are sent; with none, the step completes without bus
            // traffic.
            var changed = MatchedUnitPairs.Where(p => p.SystemUnit.Unit.Id != p.ProjectUnit.Unit.Id).ToList();
            if (changed.Any())
            {
                var parameters = new EvveTraIdConfiguratorParameters { ServiceEvveTraId = communicator.StudioEvveTraId };
                foreach (var pair in changed)
                {
                    parameters.AddUnit(pair.ProjectUnit.Unit.Id, pair.SystemUnit.Unit.Serial, pair.SystemUnit.Unit.UnitType.Id, pair.SystemUnit.Unit.NMEAAddress);
                }

                await EvveTraIdConfigurator.Configure(parameters, communicator, CancellationToken.None);
                // The shown addresses change only after Configure returns; if it throws, none
                // change.
                foreach (var pair in changed)
                {
                    pair.SystemUnit.EvveTraAddress = pair.ProjectUnit.Unit.Id;
                }
            }
            step.SetStatus(ActionStepStatus.Completed);
        }

        /// <summary>
        /// A master on the bus that is not the unit taking the project's master role is unset.
        /// </summary>
        private async Task UnsetOtherMasters(Communicator communicator, MatchingUnitPairViewModel masterPair, ActionStepViewModel step)
        {
            step.SetStatus(ActionStepStatus.InProgress);
            // Every bus master, matched or not, is unset except the unit matched with the project
            // master; stand-alone masters count too.
            var otherMasters = SystemUnitCollection.UnitsAll
                .Where(u => u != masterPair.SystemUnit && (u.Unit.IsSystemMaster || u.Unit.IsSystemStandAloneMaster))
                .ToList();
            foreach (var master in otherMasters)
            {
                await MasterConfigurator.UnsetMaster(new UnsetMasterParameters
                {
                    ServiceEvveTraId = communicator.StudioEvveTraId,
                    MasterEvveTraId = master.Unit.Id,
                    MasterNmeaAddress = master.Unit.NMEAAddress
                }, communicator, CancellationToken.None);
            }
            step.SetStatus(ActionStepStatus.Completed);
        }

        /// <summary>
        /// The net list that the project builds goes to the unit on the bus that is matched with
        /// the project's master; the master restarts with it, which may take a USB or serial
        /// interface off the bus for a moment.
        /// </summary>
        private async Task SendNetList(Communicator communicator, MatchingUnitPairViewModel masterPair, ActionStepViewModel step)
        {
            step.SetStatus(ActionStepStatus.InProgress);
            // The net list is built from the project as it is at send time.
            var netList = Command(new CreateNetListDataCommand { Project = ProjectModel.Project });

            var parameters = new NetListLoaderParameters
            {
                MasterNmeaAddress = masterPair.SystemUnit.Unit.NMEAAddress,
                MasterEvveTraId = masterPair.ProjectUnit.Unit.Id,
                ServiceEvveTraId = communicator.StudioEvveTraId,
                NetListChecksum = netList.Checksum
            };

            await NetlistLoader.TransferNetlist(parameters, netList.Components, netList.Properties, communicator, CancellationToken.None,
                state => Dispatcher.BeginInvoke(new Action(() => step.Name = NetListStepName(state.Step))));

            // The step completes only after the current interface is connected again.
            await InterfaceReconnectHelper.EnsureInterfaceIsConnected(communicator.CurrentInterface, communicator, _interfaceScanner);
            step.Name = SendConfigurationWindowRes.NetlistCompleteStepName;
            step.SetStatus(ActionStepStatus.Completed);
        }

        private static string NetListStepName(NetListLoaderStep loaderStep)
        {
            switch (loaderStep)
            {
                case NetListLoaderStep.SetupDataTransfer: return SendConfigurationWindowRes.NetlistSetupStepName;
                case NetListLoaderStep.SendSignals: return SendConfigurationWindowRes.NetlistSendComponentSignalsStepName;
                case NetListLoaderStep.SendProperties: return SendConfigurationWindowRes.NetlistSendComponentPropertiesStepName;
                // Any other loader step shows the complete name.
                default: return SendConfigurationWindowRes.NetlistCompleteStepName;
            }
        }
    }
}
