/*
 * Byte direction of a netlist transfer: PC to master, 0, or master to PC, 1.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Netlist
{
    public enum TransferDirections : byte
    {
        FromPcToMaster = 0,
        FromMasterToPc = 1,
    }
}
