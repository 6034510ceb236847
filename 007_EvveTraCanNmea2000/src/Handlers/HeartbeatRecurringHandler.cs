/*
 * Broadcasts a heartbeat parameter group to the global address on each Handle call, but only while
 * the host reports a claimed address. Each send advances a counter that runs from 0 to 251 and
 * then wraps.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Nmea2000.Pgns;

namespace EvveTra.Can.Nmea2000.Handlers
{
    public class HeartbeatRecurringHandler : IRecurringActionHandler
    {
        private IScheduledActionHandlerHost _host;
        public byte SequenceCounter { get; private set; }
        public TimeSpan RecurringInterval { get; set; } = TimeSpan.FromSeconds(5);
        public object SyncronizationContext { get; } = new object();
        public bool IsInitialized => _host != null;

        public void Initialize(IScheduledActionHandlerHost host)
        {
            _host = host;
        }

        public void Handle()
        {
            if (_host.IsAddressClaimed())
            {
                var heartbeat = CreateHearbeatPg();

                // Incremented after the group is built, so the first heartbeat carries 0; at 251
                // the step gives 252, and the modulo returns it to 0.
                SequenceCounter++;
                SequenceCounter %= 252;

                _host.Write(heartbeat, J1939.J1939.GlobalAddress);
            }
        }

        protected virtual HeartbeatPg CreateHearbeatPg()
        {
            // UpdateRate carries the interval in seconds, 5 by default.
            return new HeartbeatPg()
            {
                UpdateRate = RecurringInterval.TotalSeconds,
                SequenceCounter = SequenceCounter,
                Class1ControllerState = HeartbeatControllerState.Error,
                Class2ControllerState = HeartbeatControllerState.Warning,
                EquipmentStatus = HeartbeatControllerState.Error
            };
        }
    }
}
