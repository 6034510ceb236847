using System.Collections.Concurrent;
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Rv;
using EvveTra.Can.Rv.Dgns;
using EvveTra.Can.Rv.Dgns.CirculationPump;
using EvveTra.Tests.Can;
using Xunit;
using TankInstance = EvveTra.Can.Rv.Dgns.TankStatus.Instance;

namespace EvveTra.Tests.Rv
{
    /// <summary>
    /// Two RV-C controllers joined as a program joins them: Kvaser adapter on the stand-in bus,
    /// the RV-C configuration with its compatibility handlers, then the controller.
    /// </summary>
    [Collection(StandInBus.Name)]
    public class RvControllerJobTests
    {
        [Fact]
        public void TwoRvControllersClaimAddressesAndExchangeDataGroups()
        {
            var panel = Start(0, uniqueNumber: 1);
            var tankSensor = Start(1, uniqueNumber: 2);
            try
            {
                // Both listeners are attached before anything is written, so neither group can
                // arrive unobserved.
                var atPanel = Listen(panel);
                var atSensor = Listen(tankSensor);
                // The unique numbers 1 and 2 give the two controllers different NAMEs, so the
                // address claim must leave them on distinct addresses.
                Assert.True(StandInBus.WaitFor(() => panel.IsAddressClaimed && tankSensor.IsAddressClaimed && panel.Address != tankSensor.Address));

                tankSensor.Write(new TankStatusDg { Instance = TankInstance.FreshWater, RelativeLevel = 6, Resolution = 8, TankSize = 200 });
                panel.Write(new CirculationPumpCommandDg { Instance = 1, OutputMode = OutputMode.TestForcedOn });

                Assert.True(StandInBus.WaitFor(() => atPanel.OfType<TankStatusDg>().Any() && atSensor.OfType<CirculationPumpCommandDg>().Any()));
                var tank = atPanel.OfType<TankStatusDg>().Single();
                // No priority is set on the written group, so Six is the priority the tank status
                // goes out with by default.
                Assert.Equal((TankInstance.FreshWater, 6, 200, tankSensor.Address, Priority.Six), (tank.Instance, (int)tank.RelativeLevel, (int)tank.TankSize, tank.SourceAddress, tank.Priority));
                var command = atSensor.OfType<CirculationPumpCommandDg>().Single();
                Assert.Equal((1, OutputMode.TestForcedOn, panel.Address), ((int)command.Instance, command.OutputMode, command.SourceAddress));
            }
            finally
            {
                // Both controllers are stopped even when an assertion fails, so the shared bus is
                // free for the next test in the collection.
                tankSensor.Stop();
                panel.Stop();
            }
        }

        private static J1939Controller Start(int channel, int uniqueNumber)
        {
            var configuration = new RvCanControllerConfiguration(new RvCanParameterGroupFactory()) { UniqueNumber = uniqueNumber };
            // The compatibility handlers are added before the controller starts, in the same order
            // a program uses.
            configuration.UseRvCanCompability();
            return StandInBus.Start(channel, configuration);
        }

        private static ConcurrentQueue<IParameterGroup> Listen(J1939Controller controller)
        {
            // The handler enqueues while the test thread reads, so the collection must take
            // concurrent access.
            var received = new ConcurrentQueue<IParameterGroup>();
            controller.ParameterGroupReceived += (pg, sourceInfo) => received.Enqueue(pg);
            return received;
        }
    }
}
