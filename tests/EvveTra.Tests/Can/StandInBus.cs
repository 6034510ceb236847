using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using EvveTra.Can.J1939;
using EvveTra.Can.Kvaser;
using EvveTra.Can.Messaging;
using Xunit;

namespace EvveTra.Tests.Can
{
    /// <summary>
    /// Tests on the stand-in bus (the canlib32 stand-in under the project's Kvaser adapter) share
    /// one bus, so they run one at a time and apart from the other tests.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class StandInBus
    {
        public const string Name = "Stand-in bus";

        /// <summary>
        /// The adapter on a channel of the stand-in bus; fails at once with how to build the
        /// stand-in when it is missing.
        /// </summary>
        public static KvaserCanAdapter Adapter(int channel)
        {
            if (!NativeLibrary.TryLoad("canlib32", typeof(StandInBus).Assembly, null, out _))
            {
                Assert.Fail("The canlib32 stand-in is not built: run bash stubs/canlib32/build.sh, then build the tests again.");
            }
            return new KvaserCanAdapter(channel);
        }

        /// <summary>
        /// A controller with the given configuration on a channel of the stand-in bus, started.
        /// </summary>
        public static J1939Controller Start(int channel, J1939ControllerConfiguration configuration)
        {
            var controller = new J1939Controller(configuration, Adapter(channel));
            controller.Start();
            return controller;
        }

        /// <summary>
        /// Once both controllers hold an address of their own, runs the job with what the first
        /// receives from then on (and how it came); stops both after.
        /// </summary>
        public static void RunWithTwoControllers(J1939Controller first, J1939Controller second,
            Action<J1939Controller, J1939Controller, ConcurrentQueue<IParameterGroup>, ConcurrentDictionary<IParameterGroup, SourceInfo>> job)
        {
            try
            {
                var received = new ConcurrentQueue<IParameterGroup>();
                var sourceInfos = new ConcurrentDictionary<IParameterGroup, SourceInfo>();
                first.ParameterGroupReceived += (pg, sourceInfo) =>
                {
                    sourceInfos[pg] = sourceInfo;
                    received.Enqueue(pg);
                };
                Assert.True(WaitFor(() => first.IsAddressClaimed && second.IsAddressClaimed && first.Address != second.Address));
                received.Clear();

                job(first, second, received, sourceInfos);
            }
            finally
            {
                second.Stop();
                first.Stop();
            }
        }

        /// <summary>
        /// Waits until the condition holds, at most the given time.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
