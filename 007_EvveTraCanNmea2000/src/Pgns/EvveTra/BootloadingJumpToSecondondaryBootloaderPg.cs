/*
 * Command with group function 37 and no payload beyond the base header. It differs from the
 * primary-bootloader jump only in this value.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingJumpToSecondondaryBootloaderPg : BootloadingPgBase
    {
        public BootloadingJumpToSecondondaryBootloaderPg()
        {
            GroupFunction = 37;
        }
        public override string GetName() { return "EvveTra Bootloading: Jump To Secondardy Bootloader"; }
    }
}
