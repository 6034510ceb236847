/*
 * Wraps one scanned device for the unset-master list. It copies the device's serial, NMEA address
 * and type name, and builds a model Unit from it and the firmware list to decide whether it is a
 * system master.
 */
using EvveTra.Studio.Model;
using EvveTra.Studio.Services;
using System.Collections.Generic;
using EvveTra.Switching.Services.Devices;
using Unit = EvveTra.Studio.Model.Unit;

namespace EvveTra.Studio.ViewModels.UnsetMaster
{
    public class UnsetMasterUnitViewModel : ViewModelBase
    {
        private readonly Unit _unit;
        private readonly DeviceInfo _deviceInfo;

        public byte Address { get; set; }

        public uint Serial { get; private set; }

        public UnitType UnitType { get; private set; }

        public byte Id
        {
            // Reads 0 when the device has no id. Setting it writes into the shared DeviceInfo.
            get => _deviceInfo.EvvetraId.GetValueOrDefault();
            set => _deviceInfo.EvvetraId = value;
        }

        public string UnitTypeName { get; set; }
        public string UnitName { get; set; }
        public bool IsSystemMaster => _unit.IsSystemMaster || _unit.IsSystemStandAloneMaster;
        public bool CanBeUnset { get; set; }

        public UnsetMasterUnitViewModel(DeviceInfo deviceInfo, UnitType unitType, IEnumerable<Firmware> firmwares)
        {
            Serial = deviceInfo.SerialNumber;
            Address = (byte)deviceInfo.NmeaAddress;
            _deviceInfo = deviceInfo;
            UnitType = unitType;
            UnitTypeName = unitType.Name;
            UnitName = unitType.Name;
            _unit = deviceInfo.ToUnit(firmwares);
            // _unit must be set first because IsSystemMaster reads it. Type ids 105 and 101 are
            // excluded even when they are masters.
            CanBeUnset = unitType.Id != 105 && unitType.Id != 101 && IsSystemMaster;
        }
    }
}
