/*
 * Request for bootloader information, group function 176. It adds nothing beyond the base header;
 * the reply uses group function 177.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingGetBootloaderInfoPg : BootloadingPgBase
    {
        public BootloadingGetBootloaderInfoPg()
        {
            GroupFunction = 176;
        }
        public override string GetName() { return "EvveTra Bootloading: Get Bootloader Info"; }
    }
}
