/*
 * Wraps one scanned device and the unit type matched to it as a selectable row for project
 * creation, passing device fields through read-only properties.
 */
using EvveTra.Studio.Model;
using EvveTra.Switching.Services.Devices;
using GalaSoft.MvvmLight;
using System.Runtime.CompilerServices;

namespace EvveTra.Studio.ViewModels
{
    public class CreateProjectFromSystemUnitViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Starts true, so each found unit is preselected. The setter uses Set, which raises
        /// PropertyChanged only when the value actually changes.
        /// </summary>
        private bool _isSelected = true;

        #endregion

        #region Constructors

        public CreateProjectFromSystemUnitViewModel(DeviceInfo deviceInfo, UnitType unitType)
        {
            UnitType = unitType;
            DeviceInfo = deviceInfo;
        }

        #endregion

        #region Properties

        public DeviceInfo DeviceInfo { get; set; }

        public byte Address => (byte)DeviceInfo.NmeaAddress;

        public uint SerialNumber => DeviceInfo.SerialNumber;

        public byte? EvveTraId => DeviceInfo.EvvetraId;

        public UnitType UnitType { get; private set; }

        /// <summary>
        /// UnitTypeName and UnitName both return UnitType.Name.
        /// </summary>
        public string UnitTypeName => UnitType.Name;

        public string UnitName => UnitType.Name;

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }

        #endregion

        #region Methods

        #endregion
    }
}
