/*
 * Holds three byte settings; ServiceEvveTraId defaults to 254 and the other two default to zero.
 */
namespace EvveTra.Switching.Services.Configuration
{
    public class UnsetMasterParameters
    {
        public byte ServiceEvveTraId { get; set; } = 254;
        public byte MasterEvveTraId { get; set; }
        public byte MasterNmeaAddress { get; set; }
    }
}
