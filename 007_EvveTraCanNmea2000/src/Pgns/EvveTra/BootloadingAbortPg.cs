/*
 * Bootloading abort command, group function 129. It has no payload beyond the group function and
 * socket id that the base reads and writes.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingAbortPg : BootloadingPgBase
    {
        public BootloadingAbortPg()
        {
            GroupFunction = 129;
        }

        protected override int Populate(byte[] data)
        {
            return base.Populate(data);
        }
        public override string GetName()
        {
            return "EvveTra Bootloading: Abort";
        }
    }
}
