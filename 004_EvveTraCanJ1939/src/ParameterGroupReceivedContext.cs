/*
 * Holds the flags a handler sets while a received parameter group is passed along. Stopping
 * propagation also marks the group handled, and neither flag can be cleared.
 */
namespace EvveTra.Can.J1939
{
    public class ParameterGroupReceivedContext
    {
        public bool PropagationStopped { get; private set; }
        public bool IsHandled { get; private set; }

        public void SetIsHandled()
        {
            IsHandled = true;
        }


        public void StopProgagation()
        {
            PropagationStopped = true;
            SetIsHandled();
        }




    }


}
