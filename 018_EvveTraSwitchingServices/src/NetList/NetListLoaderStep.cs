/*
 * Phases of a netlist transfer, from data transfer setup to completion.
 */
namespace EvveTra.Switching.Services.NetList
{
    public enum NetListLoaderStep
    {
        SetupDataTransfer,
        SendSignals,
        SendProperties,
        SendComplete
    }
}
