using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvveTra.Can;
using EvveTra.Can.ComPort;
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;
using Microsoft.Win32.SafeHandles;
using Xunit;

namespace EvveTra.Tests.Can
{
    /// <summary>
    /// The serial adapter on one end of a pseudo-terminal pair; the test plays the unit on the
    /// other end.
    /// </summary>
    public class ComPortCanAdapterTests
    {
        [Fact]
        public void FramesCrossTheSerialLineBothWays()
        {
            // The pair comes from libc, so this test only runs where libc offers posix_openpt.
            using var unit = new PseudoTerminal();
            var adapter = new ComPortCanAdapter(unit.PortName);
            var communicator = new J1939CanCommunicator(new J1939CommunicatorConfiguration(new J1939ParameterGroupFactory()).UseJ1939Compability(), adapter);
            IParameterGroup received = null;
            communicator.ParameterGroupReceived += (pg, sourceInfo) => received = pg;
            communicator.Start();
            try
            {
                // The adapter opens the unit's CAN channel at 250 kbit/s.
                Assert.True(StandInBus.WaitFor(() => unit.Output.Contains("S5\rO\r")));

                // An ISO request for PGN 65014 from 0x20 to every node.
                unit.Send("T18EAFF203F6FD00\r");
                Assert.True(StandInBus.WaitFor(() => received != null));
                var request = Assert.IsType<IsoRequestPg>(received);
                Assert.Equal((65014, 0x20), (request.RequestedPgn, request.SourceAddress));

                communicator.Write(new CanFrame(0x123, new byte[] { 0x01, 0xAB }, false));
                communicator.Write(new CanFrame(0x18EAFF21, new byte[] { 0x00, 0xEE, 0x00 }, true));
                // Each frame as written: "t" plus three hex digits for an 11-bit id, "T" plus
                // eight for an extended one, then the length and data bytes, e.g. t, 123, 2, 01
                // AB. Both frames must arrive in the order written.
                Assert.True(StandInBus.WaitFor(() => unit.Output.Contains("t123201AB\rT18EAFF21300EE00\r")));
            }
            finally
            {
                communicator.Stop();
            }
            // Stopping the communicator closes the channel, so "C\r" is the last thing the unit
            // sees.
            Assert.True(StandInBus.WaitFor(() => unit.Output.EndsWith("C\r")));
        }

        /// <summary>
        /// A pseudo-terminal pair: the adapter opens the slave as its port, the test reads and
        /// writes the master.
        /// </summary>
        private sealed class PseudoTerminal : IDisposable
        {
            private readonly FileStream _master;
            private readonly StringBuilder _output = new StringBuilder();

            public string PortName { get; }

            public string Output
            {
                get
                {
                    // The reader task appends while the test polls, so both sides take this lock.
                    lock (_output)
                    {
                        return _output.ToString();
                    }
                }
            }

            public PseudoTerminal()
            {
                // O_NOCTTY keeps the terminal from becoming the test process's controlling
                // terminal.
                var fd = posix_openpt(2 /* O_RDWR */ | 0x100 /* O_NOCTTY */);
                // The slave can only be opened by name once grantpt and unlockpt have succeeded.
                Assert.True(fd >= 0 && grantpt(fd) == 0 && unlockpt(fd) == 0);
                var name = new byte[128];
                Assert.Equal(0, ptsname_r(fd, name, name.Length));
                // The name ends at the first NUL that ptsname_r writes.
                PortName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
                // A buffer size of 1 sends every Send straight to the adapter; the stream owns the
                // descriptor, so Dispose closes it and ends the reader.
                _master = new FileStream(new SafeFileHandle((IntPtr)fd, true), FileAccess.ReadWrite, 1);
                // Runs until the master closes, collecting everything the adapter writes.
                Task.Run(Read);
            }

            public void Send(string text)
            {
                var bytes = Encoding.ASCII.GetBytes(text);
                _master.Write(bytes, 0, bytes.Length);
                _master.Flush();
            }

            public void Dispose() => _master.Dispose();

            private void Read()
            {
                var buffer = new byte[256];
                try
                {
                    int count;
                    while ((count = _master.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        lock (_output)
                        {
                            _output.Append(Encoding.ASCII.GetString(buffer, 0, count));
                        }
                    }
                }
                catch (IOException)
                {
                    // The port side was closed.
                }
                catch (ObjectDisposedException)
                {
                }
            }

            [DllImport("libc", SetLastError = true)]
            private static extern int posix_openpt(int flags);

            [DllImport("libc")]
            private static extern int grantpt(int fd);

            [DllImport("libc")]
            private static extern int unlockpt(int fd);

            [DllImport("libc")]
            private static extern int ptsname_r(int fd, byte[] buf, int buflen);
        }
    }
}
