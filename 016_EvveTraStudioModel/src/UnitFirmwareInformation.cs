/*
 * Pairs a unit with a list of firmwares and treats the last entry as the newest, so the order of
 * the given sequence matters.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Studio.Model
{
    public class UnitFirmwareInformation
    {
        public Unit Unit { get; set; }

        public List<Firmware> Firmwares { get; private set; }

        /// <summary>
        /// Null for an empty list.
        /// </summary>
        public Firmware NewestFirmware => Firmwares.LastOrDefault();

        public UnitFirmwareInformation()
        { }

        public UnitFirmwareInformation(Unit unit, IEnumerable<Firmware> firmwares)
        {
            this.Unit = unit;
            this.Firmwares = firmwares.ToList();
        }
    }
}
