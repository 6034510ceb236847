/*
 * Represents one unit in the firmware upgrade dialog. It compares the unit's current binary file
 * with the matching binary in the dialog's chosen firmware to decide whether the unit is up to
 * date, would be downgraded, is incompatible or can be upgraded. The dialog owns the list of
 * sibling units, and this class reads that list to enforce isolated-bootloading rules, both for
 * automatic selection and when a unit becomes selected. Bootload settings are queried once at
 * construction through the dialog's communicator. Progress, failure and step values are held for
 * the view and raise change notifications when set.
 */
#region Using Directives
using System;
using System.Linq;
using EvveTra.Communication;
using EvveTra.Studio.Features.UpgradeFirmware;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Switching.Services.Firmware;
#endregion

namespace EvveTra.Studio.ViewModels
{
    public class FirmwareUpgradeableUnitViewModel : InfrastructureViewModel
    {
        private bool _isSelected;
        private bool _unitIdCollisionDetected;
        private ActionStepStatusViewModel _status;
        private int _upgradeProgress;
        private bool _upgradeFailed;
        private bool _upgradeInProgress;
        private FirmwareUpgradeStep _upgradeStep;

        /// <summary>
        /// Gets or sets whether a unit is selected for upgrade.
        /// </summary>
        /// <remarks>
        /// The value is only set when upgrading is enabled for the unit.
        /// Other functionality handles setting it to false based on certain conditions.
        /// </remarks>
        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                // While upgrading is disabled, every assignment is ignored, including false. A
                // unit that was selected before it became disabled therefore keeps IsSelected
                // true.
                if (!IsUpgradeEnabled)
                {
                    return;
                }

                // When a dispatcher exists, TryInvoke queues the assignment, so the field and its
                // notification can change after the setter has returned. OnPropertyChanged reacts
                // once the notification is raised.
                TryInvoke(() => Set(() => IsSelected, ref _isSelected, value));
            }
        }

        public bool UnitIdCollisionDetected
        {
            get => _unitIdCollisionDetected;

            set
            {
                TryInvoke(() => Set(() => UnitIdCollisionDetected, ref _unitIdCollisionDetected, value));
                // Both updates go through TryInvoke, so with a dispatcher they run in queue order
                // and IsUpgradeEnabled is re-announced after the collision flag has changed.
                TryInvoke(() => RaisePropertyChanged(() => IsUpgradeEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the status of current action
        /// </summary>
        public ActionStepStatusViewModel Status
        {
            get { return _status; }
            set
            {
                Set(() => Status, ref _status, value);
            }
        }

        /// <summary>
        /// Gets the unit information.
        /// </summary>
        public UnitFirmwareInformation UnitInformation { get; set; }

        /// <summary>
        /// Gets the unit.
        /// </summary>
        public Unit Unit => UnitInformation?.Unit;

        /// <summary>
        /// Gets the name of the unit.
        /// </summary>
        public string Name => Unit.Name;

        /// <summary>
        /// Gets the serial number of the unit.
        /// </summary>
        public uint SerialNumber => Unit.Serial;

        /// <summary>
        /// Gets the unit id.
        /// </summary>
        public byte Id => Unit.Id;

        /// <summary>
        /// Gets the NMEA Address of the unit.
        /// </summary>
        public byte NmeaAddress => Unit.NMEAAddress;

        /// <summary>
        /// Example: a selected unit at 2.1 being offered 2.0 shows the downgrade warning. An
        /// unselected unit shows no warning whatever its versions are.
        /// </summary>
        public bool ShowWarningText => IsSelected && (WillBeDowngraded || !IsUpgradeCompatible);

        public string WarningText
        {
            get
            {
                // The downgrade check comes first, so a unit that is both downgraded and
                // incompatible shows only the downgrade text.
                if (WillBeDowngraded)
                {
                    return DowngradeWarningText;
                }

                if (IsUpgradeCompatible)
                {
                    return string.Empty;
                }

                return IncompatibleUpgradeWarningText;
            }
        }

        public static string DowngradeWarningText => UpgradeFirmwareDialogRes.UnitDowngradeWarningText;

        public static string IncompatibleUpgradeWarningText => UpgradeFirmwareDialogRes.UnitUpgradeIncompatibleWarningText;
        /// <summary>
        /// Gets a description of the unit.
        /// </summary>
        public string Description =>
            $"{UpgradeFirmwareDialogRes.SerialNumberHeaderText}: {SerialNumber}, {CommonRes.Id}: {Id}, {UpgradeFirmwareDialogRes.NMEAAddressHeaderText}: {NmeaAddress}";

        public BinaryFileInfo CurrentBinaryFile => Unit.UnitType.BinaryFileInfo;

        public UpgradeFirmwareDialogViewModel Dialog { get; set; }

        public Communicator Communicator => Dialog.Communicator.Communicator;

        public Firmware CurrentFirmware => Dialog.CurrentFirmware;

        public UnitBootloadSettings Settings { get; set; }

        public bool IsUpgradeEnabled
        {
            get
            {
                // The null-conditional chain turns a missing unit or unit type into false. Name,
                // SerialNumber, Id and similar properties dereference Unit directly.
                return !UnitIdCollisionDetected && Unit?.UnitType?.IsUpgradeable == true;
            }
        }

        /// <summary>
        /// Example: current 1.4.0 and new 1.3.2 gives true. A unit without a valid user program
        /// never counts as downgraded, and NewVersion is only parsed after NewBinaryFile is known
        /// to be non-null.
        /// </summary>
        public bool WillBeDowngraded => HasValidUserProgram && NewBinaryFile != null && CurrentVersion > NewVersion;

        public bool IsUpgradeCompatible
        {
            get
            {
                // Without a valid user program, any new binary with content counts as compatible.
                // With one, the new binary must also be patchable from the binary currently on the
                // unit.
                return NewBinaryFile?.HasContent == true && (!HasValidUserProgram || NewBinaryFile.IsPatchableFrom(CurrentBinaryFile));
            }
        }

        public bool IsUpToDate => HasValidUserProgram && NewBinaryFile != null && CurrentVersion == NewVersion;

        public bool HasValidUserProgram => Unit.HasValidUserProgram;

        public bool CanBeAutoSelected
        {
            get
            {
                // Example: if upgradable units 3 and 5 both require isolation, only 5 qualifies,
                // because 3 sees a higher id. If an upgradable unit 7 that needs no isolation also
                // exists, neither 3 nor 5 qualifies. Settings must already be set, which the
                // constructor does.
                return IsUpgradeEnabled
                && !IsUpToDate
                && IsUpgradeCompatible
                && !WillBeDowngraded
                // if the Unit being checked requires isolated
                // bootloading, then check that there are no other units
                // that do not require isolated bootloading
                && (!Settings.RequiresIsolatedBootloading
                || !Dialog.Units.Any(u =>
                    u.IsUpgradable
                    && u.Id != Id
                    && !u.Settings.RequiresIsolatedBootloading))
                // and check that there is no other unit with a higher id
                // that requires isolated bootloading
                && (!Settings.RequiresIsolatedBootloading
                || !Dialog.Units.Any(u =>
                    u.Id != Id
                    && u.IsUpgradable
                    && u.Settings.RequiresIsolatedBootloading
                    && u.Id > Id));
            }
        }

        /// <summary>
        /// These are the same four conditions that open CanBeAutoSelected, without the isolation
        /// checks. CanBeAutoSelected reads this property on the other units.
        /// </summary>
        public bool IsUpgradable => IsUpgradeEnabled && !IsUpToDate && IsUpgradeCompatible && !WillBeDowngraded;

        /// <summary>
        /// SingleOrDefault yields null when the firmware has no unit type with this unit's type id,
        /// and it throws if more than one matches.
        /// </summary>
        public BinaryFileInfo NewBinaryFile => CurrentFirmware.UnitTypes.SingleOrDefault(x => x.Id == Unit.UnitType.Id)?.BinaryFileInfo;

        /// <summary>
        /// System.Version parsing throws on malformed strings and on a lone component such as "1".
        /// Version strings need at least major.minor.
        /// </summary>
        public Version NewVersion => new Version(NewBinaryFile.Version);

        public Version CurrentVersion => new Version(CurrentBinaryFile.Version);

        public int UpgradeProgress
        {
            get => _upgradeProgress;

            set
            {
                // This setter assigns and notifies on every set, even when the value is unchanged.
                _upgradeProgress = value;
                RaisePropertyChanged("UpgradeProgress");
            }
        }

        public string UpgradeStatusText => GetUpgradeStatusText(_upgradeStep);

        public bool UpgradeFailed
        {
            get => _upgradeFailed;

            set
            {
                _upgradeFailed = value;
                RaisePropertyChanged("UpgradeFailed");
            }
        }

        public bool UpgradeInProgress
        {
            get => _upgradeInProgress;

            set
            {
                _upgradeInProgress = value;
                RaisePropertyChanged("UpgradeInProgress");
            }
        }

        public FirmwareUpgradeStep UpgradeStep
        {
            get => _upgradeStep;

            set
            {
                _upgradeStep = value;
                // The notification names UpgradeStatusText because that text is derived from the
                // step. No change notification is raised for UpgradeStep itself.
                RaisePropertyChanged("UpgradeStatusText");
            }
        }

        public FirmwareUpgradeableUnitViewModel(UnitFirmwareInformation unitInformation, UpgradeFirmwareDialogViewModel dialog)
        {
            UnitInformation = unitInformation;
            Dialog = dialog;
            // Every unit starts in the Queued state.
            Status = new ActionStepStatusViewModel(ActionStepStatus.Queued);
            // Listening to its own PropertyChanged lets every IsSelected change, including queued
            // ones from TryInvoke, refresh the warning and apply the selection rules.
            this.PropertyChanged += OnPropertyChanged;
            // GetSettings runs last because it needs Unit from UnitInformation and Communicator
            // from Dialog, and both are assigned above.
            GetSettings();
        }

        /// <summary>
        /// Steps with no mapping produce empty text.
        /// </summary>
        private static string GetUpgradeStatusText(FirmwareUpgradeStep step) =>
            step switch
            {
                FirmwareUpgradeStep.NotStarted => UpgradeFirmwareDialogRes.UpgradeStepNotStarted,
                FirmwareUpgradeStep.Preparing => UpgradeFirmwareDialogRes.UpgradeStepPrepareText,
                FirmwareUpgradeStep.Erase => UpgradeFirmwareDialogRes.UpgradeStepErase,
                FirmwareUpgradeStep.TransferData => UpgradeFirmwareDialogRes.UpgradeStepTransferData,
                FirmwareUpgradeStep.RestartApplication => UpgradeFirmwareDialogRes.UpgradeStepRestartApplication,
                FirmwareUpgradeStep.Done => UpgradeFirmwareDialogRes.UpgradeStepDone,
                FirmwareUpgradeStep.TimedOutOperation => UpgradeFirmwareDialogRes.MessageTimedOutErrorText,
                _ => "",
            };

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsSelected")
            {
                RaisePropertyChanged(() => ShowWarningText);
                // Only selecting triggers HandleSelection. The deselections HandleSelection makes
                // on other units re-enter this handler for those units but stop at this check.
                if (IsSelected)
                {
                    HandleSelection();
                }
            }
        }

        private void GetSettings()
        {
            Settings = this.Query<UnitBootloadSettings>(new UnitBootloadSettingsQueryHandler(new UnitBootloadSettingsQuery(Unit), Communicator));
        }

        private void HandleSelection()
        {
            // ToArray snapshots the other selected units, so deselecting them in the loops below
            // does not change the sequence being enumerated.
            var others = Dialog.Units.Except(new[] { this })
                .Where(u => u.IsSelected).ToArray();

            if (!others.Any())
            {
                return;
            }

            // A unit that needs isolated bootloading must be the only selection, so every other
            // selected unit is deselected. That deselection is ignored for units whose upgrading
            // is disabled.
            if (Settings.RequiresIsolatedBootloading)
            {
                foreach (var unit in others)
                {
                    unit.IsSelected = false;
                }

                Dialog.NotifyOfIsolatedBootloadUnitSelection();
                return;
            }

            // this unit doesn't require isolated bootloading,
            // but other units may still require it, we need 
            // to see if they require it and deselect them
            var othersRequiringIsolation = others.Where(u => u.Settings.RequiresIsolatedBootloading)
                .ToArray();

            if (!othersRequiringIsolation.Any())
            {
                return;
            }

            // Example: selecting unit 2, which needs no isolation, while unit 4 (isolated) and
            // unit 6 (not isolated) are selected deselects 4 and keeps 6.
            foreach (var unit in othersRequiringIsolation)
            {
                unit.IsSelected = false;
            }

            Dialog.NotifyOfIsolatedBootloadUnitsDeselection();
        }

        private void TryInvoke(System.Action action)
        {
            // With a dispatcher, the action is queued asynchronously through BeginInvoke. Without
            // one, it runs at once on the calling thread.
            if (Dispatcher != null)
            {
                Dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
