using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000;
using EvveTra.Can.Nmea2000.Pgns;
using EvveTra.Can.Nmea2000.Pgns.ComplexRequest;
using EvveTra.Tests.Can;
using Xunit;
using PgnListCode = EvveTra.Can.Nmea2000.Pgns.PgnList.GroupFunctionCode;

namespace EvveTra.Tests.Nmea2000
{
    /// <summary>
    /// The NMEA 2000 node jobs, with two controllers joined as the program joins them: the N2k
    /// factory and controller configuration with UseNmea2000Compability, then a controller on a
    /// Kvaser adapter of the stand-in bus.
    /// </summary>
    [Collection(StandInBus.Name)]
    public class N2kBusJobTests
    {
        private static readonly N2kParameterGroupFactory Factory = new N2kParameterGroupFactory();

        [Fact]
        public void AFastPacketParameterGroupIsSentAndReceived()
        {
            RunWithTwoControllers((receiver, sender, received, sourceInfos) =>
            {
                sender.Write(new ProductInformationPg { DatabaseVersion = 2101, ProductCode = 107, ModelId = "Programming interface", SoftwareVersion = "3.2.1", ModelVersion = "B", ModelSerialCode = "40123" });

                Assert.True(StandInBus.WaitFor(() => received.OfType<ProductInformationPg>().Any()));
                var product = received.OfType<ProductInformationPg>().Single();
                Assert.Equal((2101, 107, "Programming interface", "3.2.1", "B", "40123", (int)sender.Address),
                    (product.DatabaseVersion, product.ProductCode, product.ModelId, product.SoftwareVersion, product.ModelVersion, product.ModelSerialCode, product.SourceAddress));
                // 134 bytes: 6 in the first frame and 7 in each of 19 more.
                Assert.Equal(ConnectionMethod.Destination, sourceInfos[product].ConnectionMethod);
                Assert.Equal(20, sourceInfos[product].CanFrames.Count());
            });
        }

        [Fact]
        public void ProductInformationConfigurationInformationAndThePgnListsAreAnswered()
        {
            RunWithTwoControllers((requester, responder, received, _) =>
            {
                requester.Write(new IsoRequestPg { RequestedPgn = 126996 }, responder.Address);
                requester.Write(new IsoRequestPg { RequestedPgn = 126998 }, responder.Address);
                requester.Write(new RequestGroupFunctionPg { RequestedPgn = 126464, TransmissionInterval = 0, RequestFieldsData = new byte[0] }, responder.Address);

                Assert.True(StandInBus.WaitFor(() => received.OfType<ProductInformationPg>().Any()
                                                     && received.OfType<ConfigurationInformationPg>().Any()
                                                     && received.OfType<PgnListGroupFunctionPg>().Count() == 2));
                var product = received.OfType<ProductInformationPg>().Single();
                Assert.Equal(("Responder", 304, (int)responder.Address), (product.ModelId, product.ProductCode, product.SourceAddress));
                var configuration = received.OfType<ConfigurationInformationPg>().Single();
                Assert.Equal(("Engine room", "N/A"), (configuration.InstallationDescription1, configuration.InstallationDescription2));
                var lists = received.OfType<PgnListGroupFunctionPg>().ToDictionary(l => l.FunctionCode);
                Assert.Equal(N2kControllerConfiguration.DefaultPgnTransmitList(), lists[PgnListCode.TransmitPgnList].Pgns);
                Assert.Equal(N2kControllerConfiguration.DefaultPgnReceiveList(), lists[PgnListCode.ReceivePgnList].Pgns);
            });
        }

        [Fact]
        public void CommandedProductInformationIsAcknowledgedKeptAndBroadcast()
        {
            RunWithTwoControllers((commander, node, received, _) =>
            {
                // Field 3 is the model id; its size is that of the current one ("Responder").
                // Fields 7 and 8, the certification level and load equivalency, are a byte each.
                var modelId = Encoding.ASCII.GetBytes("Bow panel");
                commander.Write(new CommandGroupFunctionPg { CommandedPgn = 126996, NumberOfPairsOfCommandedParametersToFollow = 3, CommandFieldsData = new byte[] { 3 }.Concat(modelId).Concat(new byte[] { 7, 10, 8, 40 }).ToArray() }, node.Address);

                Assert.True(StandInBus.WaitFor(() => received.OfType<AcknowledgeGroupFunctionPg>().Any() && received.OfType<ProductInformationPg>().Any()));
                var acknowledge = received.OfType<AcknowledgeGroupFunctionPg>().Single();
                Assert.Equal((126996, PgnErrorCode.NoError, ParameterErrorCode.NoError),
                    (acknowledge.RequestedPgn, acknowledge.PgnErrorCode, acknowledge.RequestFieldsErrorCodes.Distinct().Single()));
                var broadcast = received.OfType<ProductInformationPg>().Single();
                Assert.Equal(("Bow panel", 10, 40, (int)node.Address), (broadcast.ModelId, (int)broadcast.CertificationLevel, (int)broadcast.LoadEquivalency, broadcast.SourceAddress));

                // The node answers with the commanded values from now on.
                commander.Write(new IsoRequestPg { RequestedPgn = 126996 }, node.Address);
                Assert.True(StandInBus.WaitFor(() => received.OfType<ProductInformationPg>().Count() == 2));
                Assert.All(received.OfType<ProductInformationPg>(), p => Assert.Equal(("Bow panel", 10, 40), (p.ModelId, (int)p.CertificationLevel, (int)p.LoadEquivalency)));
            });
        }

        [Fact]
        public void ACommandIsCarriedOutByTheNodeAddressedAlone()
        {
            RunWithTwoControllers((commander, node, received, _) =>
            {
                // A third node, its model id as long as the node's.
                var third = Start(0, uniqueNumber: 3, TimeSpan.FromMinutes(1), c => c.ModelId = "Mast head");
                try
                {
                    Assert.True(StandInBus.WaitFor(() => third.IsAddressClaimed && third.Address != node.Address && third.Address != commander.Address));
                    received.Clear();

                    commander.Write(new CommandGroupFunctionPg { CommandedPgn = 126996, NumberOfPairsOfCommandedParametersToFollow = 1, CommandFieldsData = new byte[] { 3 }.Concat(Encoding.ASCII.GetBytes("Bow panel")).ToArray() }, node.Address);
                    var acknowledges = received.OfType<AcknowledgeGroupFunctionPg>();
                    Assert.True(StandInBus.WaitFor(() => acknowledges.Any()));
                    Assert.False(StandInBus.WaitFor(() => acknowledges.Count() > 1, 300));
                    Assert.Equal(node.Address, acknowledges.Single().SourceAddress);

                    commander.Write(new IsoRequestPg { RequestedPgn = 126996 }, third.Address);
                    var fromThird = received.OfType<ProductInformationPg>().Where(p => p.SourceAddress == third.Address);
                    Assert.True(StandInBus.WaitFor(() => fromThird.Any()));
                    Assert.All(fromThird, p => Assert.Equal("Mast head", p.ModelId));
                }
                finally
                {
                    third.Stop();
                }
            });
        }

        [Fact]
        public void TheHeartbeatIsSentAtItsInterval()
        {
            RunWithTwoControllers((receiver, sender, received, _) =>
            {
                Assert.True(StandInBus.WaitFor(() => received.OfType<HeartbeatPg>().Count(h => h.SourceAddress == sender.Address) >= 2));
                var beats = received.OfType<HeartbeatPg>().Where(h => h.SourceAddress == sender.Address).Take(2).ToArray();
                Assert.Equal(0.2, beats[0].UpdateRate, 3);
                Assert.Equal(beats[0].SequenceCounter + 1, beats[1].SequenceCounter);
                Assert.Equal(255, beats[0].DestinationAddress);
            }, senderHeartbeat: TimeSpan.FromMilliseconds(200));
        }

        private static J1939Controller Start(int channel, int uniqueNumber, TimeSpan heartbeat, Action<N2kControllerConfiguration> setup = null)
        {
            var configuration = new N2kControllerConfiguration(Factory) { UniqueNumber = uniqueNumber };
            setup?.Invoke(configuration);
            configuration.UseNmea2000Compability(o => o.HeartBeatInterval = heartbeat);
            return StandInBus.Start(channel, configuration);
        }

        /// <summary>
        /// Controller 1 receives; controller 2 (model "Responder", installed in the engine room)
        /// sends its heartbeat at the given interval.
        /// </summary>
        private static void RunWithTwoControllers(Action<J1939Controller, J1939Controller, ConcurrentQueue<IParameterGroup>, ConcurrentDictionary<IParameterGroup, SourceInfo>> job,
            TimeSpan? senderHeartbeat = null)
        {
            var first = Start(0, uniqueNumber: 1, TimeSpan.FromMinutes(1));
            var second = Start(1, uniqueNumber: 2, senderHeartbeat ?? TimeSpan.FromMinutes(1), c =>
            {
                c.ModelId = "Responder";
                c.InstallationDescription1 = "Engine room";
            });
            StandInBus.RunWithTwoControllers(first, second, job);
        }
    }
}
