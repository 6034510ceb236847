/*
 * Wraps one unit for ID editing, built either from a project unit or from a detected device plus
 * its unit type. The current Id and the proposed CAN address start equal. Editing the proposal
 * clamps it to 252 and recomputes HasChanged against Id. HasCollision is only set from outside.
 * Only the proposal setter updates HasChanged, so assigning Id later does not re-evaluate it.
 */
using EvveTra.Studio.Core;
using EvveTra.Studio.Model;
using EvveTra.Switching.Services.Devices;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels.SetUnitIdWindow
{
    public class SetUnitIdUnitViewModel : ViewModelBase
    {
        private byte _proposedCanAddress;
        public bool IdCanBeChanged { get; set; } = true;
        private bool _hasChanged;
        private bool _hasCollision;

        /// <summary>
        /// Setting Id through its property here raises a change notification during construction,
        /// unlike the device constructor.
        /// </summary>
        public SetUnitIdUnitViewModel(Unit unit)
        {
            Address = unit.NMEAAddress;
            Serial = unit.Serial;
            Id = unit.Id;
            UnitTypeName = unit.UnitType.Name;
            UnitType = unit.UnitType;
            // The proposal starts at the current Id, so HasChanged stays false until the proposal
            // is edited.
            _proposedCanAddress = unit.Id;
            ActionStep = new ActionStepViewModel("Blurf");
        }

        public SetUnitIdUnitViewModel(DeviceInfo deviceInfo, UnitType unitType)
        {
            Serial = deviceInfo.SerialNumber;
            Address = (byte)deviceInfo.NmeaAddress;
            // Assigns the backing field directly, so no change notification fires during
            // construction; EvvetraId must have a value or Value throws.
            _id = deviceInfo.EvvetraId.Value;
            UnitType = unitType;
            UnitTypeName = unitType.Name;
            UnitName = unitType.Name;
            _proposedCanAddress = deviceInfo.EvvetraId.Value;
            ActionStep = new ActionStepViewModel("Blurf");
        }

        public byte Address { get; set; }
        public uint Serial { get; private set; }
        public UnitType UnitType { get; private set; }
        private byte _id;

        public byte Id
        {
            get => _id;
            // Always raises a notification, even for an unchanged value, and leaves HasChanged as
            // it was.
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public string UnitTypeName { get; set; }

        public string UnitName { get; set; }

        public ActionStepViewModel ActionStep { get; set; }

        public byte ProposedCanAddress
        {
            get => _proposedCanAddress;
            set
            {
                if (_proposedCanAddress == value)
                    return;
                // Clamping happens after the equality check: with the proposal at 252, setting 255
                // passes the check, is clamped back to 252, and still raises notifications.
                if (value > 252)
                    value = 252;
                _proposedCanAddress = value;
                // Compared against the current Id: with Id 5, proposing 7 sets HasChanged true,
                // and proposing 5 again sets it back to false.
                if (_proposedCanAddress != Id)
                {
                    HasChanged = true;
                }
                else if (_proposedCanAddress == Id)
                {
                    HasChanged = false;
                }
                RaisePropertyChanged(() => ProposedCanAddress);
            }
        }

        public bool HasChanged
        {
            get => _hasChanged;
            set
            {
                if (_hasChanged == value)
                    return;
                _hasChanged = value;
                RaisePropertyChanged(() => HasChanged);
            }
        }

        public bool HasCollision
        {
            get => _hasCollision;
            set
            {
                if (_hasCollision == value)
                    return;
                _hasCollision = value;
                RaisePropertyChanged(() => HasCollision);
            }
        }
    }
}
