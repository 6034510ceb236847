/*
 * Holds the netlist loader's current step and step progress for callbacks.
 */
namespace EvveTra.Switching.Services.NetList
{
    public class NetListLoaderState : ServiceStateBase<NetListLoaderStep>
    {
    }
}
