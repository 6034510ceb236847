/*
 * Progress report naming the unit just handled and whether its write failed, on top of the
 * inherited step and percentage.
 */
namespace EvveTra.Switching.Services.EvveTraId
{
    public class EvveTraIdConfiguratorStatus : ServiceStateBase<ConfigureEvvetraIdsStep>
    {
        public uint? CurrentUnitSerialNumber { get; set; }
        
        public byte? CurrentUnitSourceAddress { get; set; }

        public bool CurrentUnitWriteFailed { get; set; }
    }
}
