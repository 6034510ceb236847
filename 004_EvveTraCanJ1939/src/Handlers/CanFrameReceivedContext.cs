/*
 * Carries flags for each received frame: only code inside the assembly can set IsHandled, but any
 * handler can set StopProgagation.
 */
namespace EvveTra.Can.J1939.Handlers
{
    public class CanFrameReceivedContext
    {
        public bool IsHandled { get; internal set; }

        public bool StopProgagation { get; set; }

        public CanFrameReceivedContext()
        {
        }
    }
}
