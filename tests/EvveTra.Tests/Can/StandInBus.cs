using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using EvveTra.Can.Kvaser;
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
