using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Communication;
using EvveTra.Communication.Ports;
using EvveTra.Communication.Services;
using EvveTra.Switching.Core;
using EvveTra.Tests.Can;
using EvveTra.Tests.Switching;
using Xunit;

namespace EvveTra.Tests.Communication
{
    /// <summary>
    /// The Studio's bus connection: the interfaces found on the stand-in bus, and going online on
    /// one of them beside a simulated unit.
    /// </summary>
    [Collection(StandInBus.Name)]
    public class CommunicationJobTests
    {
        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int SetNativeEnvironmentVariable(string name, string value, int overwrite);

        [Fact]
        public void TheInterfacesAreFoundAndTheStudioGoesOnline()
        {
            StandInBus.Adapter(0);
            var scanner = new InterfaceScanner();
            var channels = scanner.Interfaces.OfType<KvaserInterfaceInfo>().ToList();
            Assert.Equal(new[] { 0, 1 }, channels.Select(c => c.ChannelNumber));

            using var communicator = new Communicator();
            var changed = new ConcurrentQueue<string>();
            communicator.PropertyChanged += (sender, e) => changed.Enqueue(e.PropertyName);
            var heard = new ConcurrentQueue<IsoAddressClaimPg>();
            communicator.ParameterGroupReceived += (pg, sourceInfo) => { if (pg is IsoAddressClaimPg claim) heard.Enqueue(claim); };
            communicator.SetCurrentInterface(channels[0]);
            communicator.Start();
            using var unit = UnitBus.EvveTraUnit(ProductCodes.Sp8, 10001, 5);
            unit.Start();

            Assert.True(StandInBus.WaitFor(() => communicator.IsAddressClaimed && heard.Any(c => c.UniqueNumber == 10001)));
            Assert.True(communicator.IsStarted);
            Assert.Equal(channels[0], communicator.CurrentInterface);
            Assert.Contains(nameof(Communicator.IsStarted), changed);
            Assert.Contains(nameof(Communicator.Address), changed);
            Assert.Equal(251, communicator.Address);

            communicator.Stop();
            Assert.False(communicator.IsStarted);
        }

        [Fact]
        public void WithoutAUsableInterfaceTheStudioStaysOfflineAndSaysWhy()
        {
            StandInBus.Adapter(0);
            using var communicator = new Communicator();
            var connectRequests = 0;
            var errors = new ConcurrentQueue<Exception>();
            communicator.SetConnectRequiredCallback(() => connectRequests++);
            communicator.CommunicationErrorOccurred += (message, ex) => errors.Enqueue(ex);

            communicator.Start();
            communicator.Write(new IsoRequestPg { RequestedPgn = IsoAddressClaimPg.CommonParameterGroupNumber });
            Assert.Equal(2, connectRequests);

            // A channel the driver does not have.
            communicator.SetCurrentInterface(new KvaserInterfaceInfo(7, "Unplugged"));
            communicator.Start();

            Assert.False(communicator.IsStarted);
            Assert.IsType<EvveTra.Can.Kvaser.KvaserException>(Assert.Single(errors));
        }

        [Fact]
        public void InterfacesPluggedOutAndInAreReported()
        {
            StandInBus.Adapter(0);
            var scanner = new InterfaceScanner();
            var changes = new ConcurrentQueue<(string, InterfacesChangedAction)>();
            scanner.InterfacesChanged += (info, action) => changes.Enqueue((info.Id, action));
            var second = scanner.Interfaces.OfType<KvaserInterfaceInfo>().Single(i => i.ChannelNumber == 1);
            try
            {
                SetNativeEnvironmentVariable("CANLIB32_STANDIN_CHANNELS", "1", 1);
                scanner.ScanInterfaces();
                Assert.DoesNotContain(second, scanner.Interfaces);

                SetNativeEnvironmentVariable("CANLIB32_STANDIN_CHANNELS", "2", 1);
                scanner.ScanInterfaces();
            }
            finally
            {
                SetNativeEnvironmentVariable("CANLIB32_STANDIN_CHANNELS", "2", 1);
            }

            Assert.Equal(new[] { (second.Id, InterfacesChangedAction.Removed), (second.Id, InterfacesChangedAction.Added) }, changes);
            Assert.Contains(scanner.Interfaces, i => i.Equals(second));
        }
    }
}
