namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// Base of the EvveTra proprietary single-frame groups: the 2-byte proprietary header of
    /// manufacturer 304 and six payload bytes.
    /// </summary>
    public abstract class EvveTraProprietarySingleFramePgBase : ProprietaryPgBase
    {
        protected EvveTraProprietarySingleFramePgBase()
        {
            ManufacturerCode = ManufacturingCodes.EvveTra;
        }

        public override bool IsSingleFrame => true;
    }
}
