using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.J1939.Pgns.Acknowledgement;
using EvveTra.Can.Messaging;
using Xunit;

namespace EvveTra.Tests.Can
{
    /// <summary>
    /// The bus jobs, each with two controllers joined as a program joins them: Kvaser adapter on
    /// the stand-in bus, then the configuration's communicator, then the controller.
    /// </summary>
    [Collection(StandInBus.Name)]
    public class J1939BusJobTests
    {
        [Fact]
        public void AControllerLosesItsAddressToAPeerWhoseNameWins()
        {
            var first = Start(0, uniqueNumber: 1000);
            try
            {
                Assert.True(StandInBus.WaitFor(() => first.IsAddressClaimed));
                Assert.Equal(251, first.Address);

                // The peer's lower NAME wins address 251; the first controller moves to 250.
                var peer = Start(1, uniqueNumber: 5);
                try
                {
                    Assert.True(StandInBus.WaitFor(() => peer.IsAddressClaimed && first.IsAddressClaimed && first.Address == 250));
                    Assert.Equal(251, peer.Address);
                }
                finally
                {
                    peer.Stop();
                }
            }
            finally
            {
                first.Stop();
            }
        }

        [Fact]
        public void AnIsoRequestIsAnsweredOrRefused()
        {
            RunWithTwoControllers((requester, responder, received, _) =>
            {
                requester.Write(new IsoRequestPg { RequestedPgn = IsoAddressClaimPg.CommonParameterGroupNumber }, responder.Address);
                requester.Write(new IsoRequestPg { RequestedPgn = 65014 }, responder.Address);

                // The claim and the NAK can arrive in either order, so both are awaited.
                Assert.True(StandInBus.WaitFor(() => received.OfType<IsoAddressClaimPg>().Any() && received.OfType<IsoAcknowledgmentPg>().Any()));
                // Claims from the requester may also be queued, so only the responder's is picked
                // out; its NAME carries unique number 2.
                var claim = received.OfType<IsoAddressClaimPg>().Single(r => r.SourceAddress == responder.Address);
                Assert.Equal(2, claim.UniqueNumber);
                var nak = received.OfType<IsoAcknowledgmentPg>().Single();
                // The responder has no handler for 65014, so its answer is a NAK addressed back to
                // the requester.
                Assert.Equal((AckStatus.NegativeAck, 65014, requester.Address), (nak.ControlByte, nak.RequestedPgn, nak.DestinationAddress));
            });
        }

        [Fact]
        public void OnlyTheNodeAddressedAnswers()
        {
            RunWithTwoControllers((requester, responder, received, _) =>
            {
                // A third node, whose NAME loses both addresses taken, settles at 249.
                var third = Start(0, uniqueNumber: 3);
                try
                {
                    Assert.True(StandInBus.WaitFor(() => third.Address == 249));
                    // Drops the claims sent while the third node settled, so only answers to the
                    // next request are counted.
                    received.Clear();

                    // Asked for its claim, the responder alone answers.
                    requester.Write(new IsoRequestPg { RequestedPgn = IsoAddressClaimPg.CommonParameterGroupNumber }, responder.Address);
                    // Left lazy, so each check sees what has arrived since.
                    var answers = received.OfType<IsoAddressClaimPg>();
                    Assert.True(StandInBus.WaitFor(() => answers.Any()));
                    // WaitFor returns false on timeout, so this waits 300 ms for a second answer
                    // that must not come.
                    Assert.False(StandInBus.WaitFor(() => answers.Count() > 1, 300));
                    Assert.Equal(responder.Address, answers.Single().SourceAddress);

                    // An answer to the requester alone goes by RTS/CTS: only the requester clears
                    // it to send and receives it.
                    var ctsToResponder = 0;
                    // The mask drops priority and source address, leaving the TP.CM PGN with the
                    // responder as destination, e.g. 0xECFA00 when the responder sits at 250;
                    // control byte 17 is CTS.
                    responder.CanFrameReceived += frame => { if ((frame.Id & 0x3FFFF00) == (0xEC0000 | responder.Address << 8) && frame.Data[0] == 17) Interlocked.Increment(ref ctsToResponder); };
                    var thirdReceived = new ConcurrentQueue<IParameterGroup>();
                    third.ParameterGroupReceived += (pg, _) => thirdReceived.Enqueue(pg);
                    requester.Write(new IsoRequestPg { RequestedPgn = (int)ParameterGroupNumber.IsoCommandedAddress }, responder.Address);
                    Assert.True(StandInBus.WaitFor(() => received.OfType<IsoCommandedAddressPg>().Any()));
                    // The third node is not the destination of the RTS/CTS transfer, so it must
                    // get nothing.
                    Assert.False(StandInBus.WaitFor(() => thirdReceived.OfType<IsoCommandedAddressPg>().Any(), 300));
                    // A CTS from the third node would match too, so exactly one shows the
                    // requester alone took part.
                    Assert.Equal(1, ctsToResponder);
                }
                finally
                {
                    third.Stop();
                }
            });
        }

        [Fact]
        public void ASingleFrameParameterGroupIsSentAndReceived()
        {
            RunWithTwoControllers((receiver, sender, received, _) =>
            {
                sender.Write(new Phase1BasicAcQuantitiesPg { AcRmsVoltage = 230, AcRmsFrequency = 50 });

                Assert.True(StandInBus.WaitFor(() => received.OfType<Phase1BasicAcQuantitiesPg>().Any()));
                var quantities = received.OfType<Phase1BasicAcQuantitiesPg>().Single();
                // Cast to int so both tuples have the same element types.
                Assert.Equal((230, 50, (int)sender.Address), ((int)quantities.AcRmsVoltage, (int)quantities.AcRmsFrequency, quantities.SourceAddress));
            });
        }

        [Fact]
        public void AMultiPacketParameterGroupIsBroadcastByBam()
        {
            RunWithTwoControllers((receiver, sender, received, sourceInfos) =>
            {
                // Nine bytes to every node: the communicator picks BAM.
                sender.Write(new IsoCommandedAddressPg { UniqueNumber = 77, ManufacturerCode = 304, NewAddress = 42 });

                Assert.True(StandInBus.WaitFor(() => received.OfType<IsoCommandedAddressPg>().Any()));
                var commanded = received.OfType<IsoCommandedAddressPg>().Single();
                Assert.Equal((77, 42, sender.Address), (commanded.UniqueNumber, (int)commanded.NewAddress, commanded.SourceAddress));
                Assert.Equal(ConnectionMethod.Bam, sourceInfos[commanded].ConnectionMethod);
            });
        }

        [Fact]
        public void AMultiPacketAnswerToOneNodeGoesByRtsCts()
        {
            RunWithTwoControllers((requester, responder, received, sourceInfos) =>
            {
                requester.Write(new IsoRequestPg { RequestedPgn = (int)ParameterGroupNumber.IsoCommandedAddress }, responder.Address);

                Assert.True(StandInBus.WaitFor(() => received.OfType<IsoCommandedAddressPg>().Any()));
                var commanded = received.OfType<IsoCommandedAddressPg>().Single();
                // Nine and 17 are what AnswerCommandedAddressRequests returns.
                Assert.Equal((9, 17, responder.Address), (commanded.UniqueNumber, (int)commanded.NewAddress, commanded.SourceAddress));
                Assert.Equal(ConnectionMethod.RtsCts, sourceInfos[commanded].ConnectionMethod);
            });
        }

        [Fact]
        public async Task ARequestIsRetriedUntilItsReplyComes()
        {
            var requester = Start(0, uniqueNumber: 1);
            J1939Controller responder = null;
            try
            {
                Assert.True(StandInBus.WaitFor(() => requester.IsAddressClaimed));
                var requests = 0;
                // 0xEAFA00 is the request PGN with destination 250 (0xFA), so every request to
                // 250, retries included, is counted.
                requester.CanFrameSent += frame => { if ((frame.Id & 0x3FFFF00) == 0xEAFA00) Interlocked.Increment(ref requests); };

                // Asked at 250 before any node is there; the peer that starts then claims 250,
                // since its NAME loses 251, and answers a retry.
                var manager = new ParameterGroupResponseManager(requester, CancellationToken.None);
                // The predicate matches the handler's answer; five retries 300 ms apart give the
                // peer time to start, claim 250 and answer.
                manager.Enqueue<IsoCommandedAddressPg>(new IsoRequestPg { RequestedPgn = (int)ParameterGroupNumber.IsoCommandedAddress, DestinationAddress = 250 },
                    commanded => commanded.NewAddress == 17, TimeSpan.FromMilliseconds(300), retryCount: 5);
                // Started after the first request goes out, so that one is unanswered and only a
                // retry can succeed.
                responder = Start(1, uniqueNumber: 2, AnswerCommandedAddressRequests);

                var status = Assert.Single(await manager.WaitAll());
                Assert.True(status.IsSuccess);
                Assert.Equal(250, status.Response.SourceAddress);
                // At least one retry was needed.
                Assert.True(requests >= 2);
            }
            finally
            {
                // Null when the test failed before the responder started.
                responder?.Stop();
                requester.Stop();
            }
        }

        private static J1939Controller Start(int channel, int uniqueNumber, Action<J1939ControllerConfiguration> setup = null)
        {
            // The setup runs after UseJ1939Compability, so handlers it adds go into the final
            // configuration.
            var configuration = new J1939ControllerConfiguration(new J1939ParameterGroupFactory()) { UniqueNumber = uniqueNumber }.UseJ1939Compability();
            setup?.Invoke(configuration);
            return StandInBus.Start(channel, configuration);
        }

        private static void AnswerCommandedAddressRequests(J1939ControllerConfiguration configuration)
        {
            // Returning null leaves the request unanswered by a handler, which makes the
            // controller send a NAK, as AnIsoRequestIsAnsweredOrRefused shows for 65014.
            configuration.AddParameterGroupRequestHandler((pgn, source) =>
                pgn == (int)ParameterGroupNumber.IsoCommandedAddress ? new IsoCommandedAddressPg { UniqueNumber = 9, NewAddress = 17 } : (IParameterGroup)null);
        }

        /// <summary>
        /// Controller 1 (NAME 1) receives; controller 2 (NAME 2) answers requests for PGN 65240
        /// with a commanded address.
        /// </summary>
        private static void RunWithTwoControllers(Action<J1939Controller, J1939Controller, ConcurrentQueue<IParameterGroup>, ConcurrentDictionary<IParameterGroup, SourceInfo>> job)
        {
            // The job gets the NAME-1 controller first and the answering NAME-2 controller second;
            // the tests name them receiver/sender or requester/responder to match.
            StandInBus.RunWithTwoControllers(Start(0, uniqueNumber: 1), Start(1, uniqueNumber: 2, AnswerCommandedAddressRequests), job);
        }
    }
}
