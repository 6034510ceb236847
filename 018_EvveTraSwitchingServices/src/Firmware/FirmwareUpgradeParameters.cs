/*
 * Holds the inputs for a firmware upgrade: a product code, a firmware file path and the target
 * units, which are added one at a time and read back in the order they were added.
 */
using System.Collections.Generic;

namespace EvveTra.Switching.Services.Firmware
{
    public class FirmwareUpgradeParameters
    {
        public byte ProductCode { get; set; }
        public string FirmwareFilePath { get; set; }
        public IEnumerable<FirmwareUpgradeUnitInfo> Units
        {
            get
            {
                return _units;
            }
        }

        public void AddUnit(int nmeaAddress, byte evveTraId)
        {
            var unit = new FirmwareUpgradeUnitInfo
            {
                EvveTraId = evveTraId,
                NmeaAddress = nmeaAddress
            };
            // Duplicates are not checked, so adding the same address twice gives two entries.
            _units.Add(unit);
        }
        private readonly List<FirmwareUpgradeUnitInfo> _units = new List<FirmwareUpgradeUnitInfo>();
    }
}
