/*
 * Command with group function 36 and no payload beyond the base header. It differs from the
 * secondary-bootloader jump only in this value.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingJumpToPrimaryBootloaderPg : BootloadingPgBase
    {
        public BootloadingJumpToPrimaryBootloaderPg()
        {
            GroupFunction = 36;
        }
        public override string GetName() { return "EvveTra Bootloading: Jump To Primary Bootloader"; }
    }
}
