/*
 * Two kinds of signal status report: analog or digital values.
 */
namespace EvveTra.Studio.Model
{
    public enum SignalStatusReportType
    {
        Analog,
        Digital
    }
}
