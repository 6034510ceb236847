/*
 * Carries J1939 parameter groups that are too large for one CAN frame, in both directions.
 * Outgoing, HandleWrite sends a BAM or RTS announcement and queues a transmit collection. A 15 ms
 * timer then sends that collection's data-transfer frames, paced by the CTS replies that arrive
 * through HandleReceive. Incoming, HandleReceive starts a receive collection on a BAM or RTS,
 * answering an RTS with a CTS, and adds later frames to it; once the collection is complete it
 * returns the rebuilt parameter group, and for RTS/CTS it also sends an EOM. Receive, write and
 * the timer share the lock on _transmitCollections, and Initialize must run first because every
 * path uses the host.
 */
using EvveTra.Can.J1939.Pgns;
using EvveTra.Infrastructure.Abstractions;
using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;

namespace EvveTra.Can.J1939.Handlers
{
    public class ConnectionManagementTransportHandler : IParameterGroupTransportHandler
    {
        /// <summary>
        /// These are the only PGNs this handler takes on receive; IsMultiPacket and
        /// CanHandleReceive both test membership in this list.
        /// </summary>
        private static readonly List<int> _pgnList = new List<int> { 60416, 60160 };

        private IParameterGroupTransportHandlerHost _host;
        /// <summary>
        /// Holds outgoing transfers that are still sending or waiting for a CTS. The timer walks
        /// this list and drops entries once they are complete or expired. This instance is also the
        /// lock shared by receive, write and the timer.
        /// </summary>
        private readonly List<J1939MultiPacketTransmitCollection> _transmitCollections = new List<J1939MultiPacketTransmitCollection>();
        /// <summary>
        /// Keyed by collection id, so at most one receive transfer per id is live; a new BAM with the
        /// same id replaces the old one, and a new RTS is aborted.
        /// </summary>
        private readonly Dictionary<string, J1939MultiPacketCanFrameCollection> _receiveCollections = new Dictionary<string, J1939MultiPacketCanFrameCollection>();
        /// <summary>
        /// Holds receive collections that were dropped as expired or replaced. They stay here until
        /// NotifyExpiredCollections reports them to the host and clears the list at the end of
        /// HandleReceive.
        /// </summary>
        private readonly List<J1939MultiPacketCanFrameCollection> _expiredReceiveCollections = new List<J1939MultiPacketCanFrameCollection>();
        /// <summary>
        /// Fires every 15 ms while any transfer is queued. AddToTransmitQueue starts it, and
        /// CheckTransmitQueue stops it once the queue is empty.
        /// </summary>
        private readonly Timer _sendQueueTimer = new Timer(15);
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<ConnectionManagementTransportHandler>();
        /// <summary>
        /// Stopwatch reading taken when the last BAM or data frame was sent, so the debug log can
        /// show the milliseconds between frames.
        /// </summary>
        private long _stopwatchMem;
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public static bool IsMultiPacket(int pgn)
        {
            return _pgnList.Contains(pgn);
        }

        /// <summary>
        /// When set, Write only logs. No BAM, RTS, CTS, EOM, abort or data frame reaches the bus,
        /// but collections are still created and tracked.
        /// </summary>
        public bool SilentMode { get; set; }
        /// <summary>
        /// Unless this is set, each received connection frame's context is marked to stop
        /// propagation, so later handlers don't see it.
        /// </summary>
        public bool PropagateConnectionParameterGroups { get; set; }
        /// <summary>
        /// The address of the node this handler works for, set by its controller; an RTS/CTS
        /// transfer to another node is then neither answered nor received. Unset, it takes all.
        /// </summary>
        public Func<byte> GetAddress { get; set; }
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Must be called before any receive or write, because both use _host. It hooks the timer
        /// handler and starts the stopwatch, but does not start the timer.
        /// </summary>
        public void Initialize(IParameterGroupTransportHandlerHost host)
        {
            _host = host;
            _sendQueueTimer.Elapsed += CheckTransmitQueue;
            _stopwatch.Start();
            IsInitialized = true;
        }

        public bool CanHandleReceive(Messaging.IIdentifier id)
        {
            return _pgnList.Contains(id.Pgn);
        }

        public (Messaging.IParameterGroup, SourceInfo) HandleReceive(CanFrame canFrame, CanFrameReceivedContext context)
        {
            // Moves receive collections already marked expired out of the dictionary before this
            // frame is matched, so a stale transfer is not extended by it.
            UpdateExpiredCollections();

            if(!PropagateConnectionParameterGroups)
            {
                context.StopProgagation = true;
            }

            lock (_transmitCollections)
            {
                try
                {
                    var pg = _host.ParameterGroupFactory.Create(canFrame);

                    if (pg is ConnectionManagementCts)
                    {
                        var cts = pg as ConnectionManagementCts;
                        var trId = J1939MultiPacketTransmitCollection.CreateCollectionIdFromCts(pg);
                       _logger?.LogDebug("{trId} CTS Received regarding Pgn: {pgnToReceive}, CTS: {ctsDetails}", trId, cts.PgnToReceive, cts.ToText());
                        // First throws if no queued transfer has this id, for example a CTS
                        // arriving after its transfer was removed. That exception is not caught
                        // here and leaves this method once the finally block has run.
                        var transmitCollection = _transmitCollections.First(tc => tc.CollectionId == trId);
                        transmitCollection.HandleCts(cts);

                        return (null, null);
                    }
                    else if (pg is ConnectionManagementEom)
                    {
                        var eom = pg as ConnectionManagementEom;
                        // An EOM is only logged. The matching transmit collection leaves the queue
                        // through its own IsComplete or IsExpired check in CheckTransmitQueue.
                        var trId = J1939MultiPacketTransmitCollection.CreateCollectionIdFromCts(pg);
                        _logger?.LogDebug("{trId} EOM Received regarding Pgn: {receivedPgn}, EOM: {eomDetails}", trId, eom.ReceivedPgn, eom.ToText());

                        return (null, null);
                    }
                    else
                    {
                        // RTS and data frames addressed to another node are ignored, while frames
                        // to the global address pass. If GetAddress is unset, every frame passes.
                        if (GetAddress != null && pg.DestinationAddress != J1939.GlobalAddress && pg.DestinationAddress != GetAddress())
                        {
                            return (null, null);
                        }

                        // The id comes from the parsed group, so an announcement and its data
                        // frames must map to the same id to land in one collection.
                        var collectionId = J1939MultiPacketCanFrameCollection.CreateCollectionId(pg);
                        // This is null both when no transfer has this id and when the stored one
                        // has just expired; in either case the frame is treated as the start of a
                        // new transfer.
                        var collection = GetExistingReceiveCollection(canFrame, collectionId);
                        
                        if (collection == null)
                        {
                            // Starting a collection yields no result. A parameter group only comes
                            // back once a later data frame completes the collection.
                            HandleNewReceiveCollection(canFrame, pg, collectionId);
                        }
                        else
                        {
                            return HandleExistingReceiveCollection(canFrame, pg, collection);
                        }
                    }
                }
                catch (Messaging.MultiPacketFrameExpiredException)
                {}
                finally
                {
                    // Runs on every path, including exceptions, so collections retired during this
                    // call are reported to the host before the lock is released.
                    NotifyExpiredCollections();
                }
            }

            return (null, null);
        }

        public bool CanHandleWrite(Messaging.IParameterGroup parameterGroup, int destinationAddress, ConnectionMethod connectionMethod)
        {
            // Only the connection method is checked; the parameter group and destination are not.
            return connectionMethod == ConnectionMethod.Bam || connectionMethod == ConnectionMethod.RtsCts;
        }

        public void HandleWrite(Messaging.IParameterGroup parameterGroup, int destinationAddress, ConnectionMethod connectionMethod)
        {
            // A group that fits in one frame skips the handshake even when BAM or RTS/CTS was
            // asked for, and goes straight to the given destination.
            if (parameterGroup.IsSingleFrame)
            {
                _logger?.LogDebug("Pgn {pgn} is sent sent without connectionManagement since it is a singleFrame PG, Source connection method {connectionMethod}", parameterGroup.Pgn, connectionMethod);
                parameterGroup.DestinationAddress = destinationAddress;
                Write(parameterGroup);
            }
            else
            {
                // Under the lock, so a CTS that answers the RTS at once finds the transfer queued.
                lock (_transmitCollections)
                {
                    // Throws MultiPacketException before anything is sent if a transfer with the
                    // same collection id is already queued.
                    var transmitCollection = GetTransmitCollection(parameterGroup, destinationAddress, connectionMethod);
                    StartConnection(parameterGroup, destinationAddress, connectionMethod, transmitCollection);                
                    AddToTransmitQueue(transmitCollection);
                }
            }
        }
        
        /// <summary>
        /// Sends the announcement that opens the transfer; data frames follow only from the timer.
        /// A BAM goes to the global address whatever destination was given, and it sets TotalBytes
        /// on the collection.
        /// </summary>
        private void StartConnection(Messaging.IParameterGroup pg, int destinationAddress, ConnectionMethod connectionMethod, J1939MultiPacketTransmitCollection transmitCollection)
        {
            if (connectionMethod == ConnectionMethod.Bam)
            {
                var pgn = ConnectionManagementBam.CreateFromPgnToTransfer(pg);
                pgn.SourceAddress = pg.SourceAddress;
                pgn.DestinationAddress = J1939.GlobalAddress;
                transmitCollection.TotalBytes = pgn.TotalMessageSize;
                Write(pgn);
                _stopwatchMem = _stopwatch.ElapsedMilliseconds;
            }
            else if (connectionMethod == ConnectionMethod.RtsCts)
            {
                // The frame count and data length are cast to byte and ushort, so the RTS carries
                // their true values only for fewer than 256 frames and fewer than 65536 bytes.
                var pgn = new ConnectionManagementRts
                {
                    DestinationAddress = destinationAddress,
                    SourceAddress = pg.SourceAddress,
                    PgnToSend = pg.Pgn,
                    FrameCount = (byte)transmitCollection.FrameCount,
                    TotalMessageSize = (ushort)pg.GetData().Length
                };

                Write(pgn);
            }
        }

        private void AddToTransmitQueue(J1939MultiPacketTransmitCollection transmitCollection)
        {
            _transmitCollections.Add(transmitCollection);
            if (!_sendQueueTimer.Enabled)
            {
                _sendQueueTimer.Start();
            }
        }

        private J1939MultiPacketTransmitCollection GetTransmitCollection(Messaging.IParameterGroup pg, int destinationAddress, ConnectionMethod connectionMethod)
        {
            var transmitCollection = J1939MultiPacketTransmitCollection.FromParameterGroupToTransmit(pg, destinationAddress, connectionMethod);

            if (_transmitCollections.Any(tc => tc.CollectionId == transmitCollection.CollectionId))
            {
                throw new Messaging.MultiPacketException(pg.ToCanIdentifier(), "Only on active connection to the same address with the same type is allow");
            }

            return transmitCollection;
        }

        /// <summary>
        /// Handles a frame that matched a live receive collection. It returns the rebuilt group and
        /// its source info only when this frame completes the transfer, and otherwise returns
        /// (null, null).
        /// </summary>
        private (Messaging.IParameterGroup parameterGroup, SourceInfo sourceInfo) HandleExistingReceiveCollection(CanFrame canFrame, Messaging.IParameterGroup pg, J1939MultiPacketCanFrameCollection collection)
        {
            // A second RTS arriving for a transfer already in progress is answered with an abort
            // to the sender and the existing collection is kept; a second BAM replaces it.
            if (pg is ConnectionManagementRts)
            {
                var rts = pg as ConnectionManagementRts;

                var abort = new ConnectionManagementAbort
                {
                    DestinationAddress = pg.SourceAddress,
                    PgnToAbort = rts.PgnToSend
                };

                Write(abort);
            }
            else if (pg is ConnectionManagementBam)
            {
                // Restarting through HandleNewReceiveCollection replaces the entry under the same
                // id and moves the old collection to the discarded list.
                HandleNewReceiveCollection(canFrame, pg, collection.CollectionId);
                return (null, null);
            }
            else
            {
                collection.AddCanFrame(pg, canFrame);
            }


            if (collection.IsComplete)
            {
                var (parameterGroup, sourceInfo) = CreateParameterGroup(collection);

                // The entry is removed before returning, so a later BAM or RTS with the same id
                // starts a fresh transfer.
                _receiveCollections.Remove(collection.CollectionId);

                if(collection.ConnectionMethod == ConnectionMethod.RtsCts)
                {
                    _logger?.LogDebug("{collectionId} RTS/CTS completed. About to respond with EOM", collection.CollectionId);

                    // The EOM goes back to the original sender, with the RTS addresses swapped. It
                    // echoes the transfer's frame count, byte total and PGN.
                    var eomPg = new ConnectionManagementEom
                    {
                        DestinationAddress = collection.Id.SourceAddress,
                        SourceAddress = collection.Id.DestinationAddress,
                        FrameCount = collection.ExpectedFrameCount,
                        TotalMessageSize = (ushort)collection.TotalBytes,
                        ReceivedPgn = collection.Id.Pgn
                    };

                    Write(eomPg);

                    return (parameterGroup, sourceInfo);
                }
                else
                {
                    _logger?.LogDebug("{collectionId} BAM message completed. info: {id}",
                        collection.CollectionId, collection.Id);
                    return (parameterGroup, sourceInfo);
                }

            }

            return (null, null);
        }
        
        /// <summary>
        /// Decodes the joined data of all frames and stamps the group with the last frame's
        /// timestamp. If decoding fails, the partly built group carried by the exception is still
        /// returned, with a warning on its source info, so the caller gets a result either way.
        /// </summary>
        private (Messaging.IParameterGroup parameterGroup, SourceInfo sourceInfo) CreateParameterGroup(J1939MultiPacketCanFrameCollection frameCollection)
        {
            Messaging.IParameterGroup parameterGroup;

            var sourceInfo = new SourceInfo(frameCollection.CanFrames, frameCollection.ConnectionMethod);
            
            try
            {
                parameterGroup = _host.ParameterGroupFactory.Create(frameCollection.Id, frameCollection.Data.ToArray(), frameCollection.CanFrames.Last().Timestamp);
            }
            catch(Messaging.CreateParameterGroupException e)
            {
                parameterGroup = e.ParameterGroup;
                sourceInfo.AddWarning($"{frameCollection.CollectionId} An error occured when decoding parametergroup. Note that data may not be valid!. Exception details {e.InnerException.Message}");
            }

            return (parameterGroup, sourceInfo);
        }

        private void HandleNewReceiveCollection(CanFrame canFrame, Messaging.IParameterGroup pg, string collectionId)
        {
            // Decodes the frame again and throws MultiPacketException unless it is a BAM or RTS,
            // so a data frame for an unknown or expired transfer starts nothing.
            ValidateFirstFrame(canFrame);
            CreateNewReceiveCollection(pg, collectionId);

            if (pg is ConnectionManagementRts)
            {
                var rts = pg as ConnectionManagementRts;
                _logger?.LogDebug("{collectionId} RTS Received, about to respond with CTS. Pgn to receive {pgnToSend}, RTS: {rtsDetails}",collectionId, rts.PgnToSend, rts.ToText());
                // Only an RTS is answered, with a CTS built from it; the BAM branch just logs.
                var cts = ConnectionManagementCts.FromRts(rts);
                Write(cts);
            }
            else if (pg is ConnectionManagementBam)
            {
                var bam = pg as ConnectionManagementBam;
                _logger?.LogDebug("{collectionId} BAM Received. Pgn to receive {pgnToSend}, {bamDetails}", collectionId, bam.PgnToSend, bam.ToText());
            }
        }

        private J1939MultiPacketCanFrameCollection GetExistingReceiveCollection(CanFrame canFrame, string collectionId)
        {
            if (_receiveCollections.ContainsKey(collectionId))
            {
                var collection = _receiveCollections[collectionId];
                // Expiry is judged against this incoming frame before the collection is used.
                collection.UpdateIsExpired(canFrame);

                //Expired
                if (collection.IsExpired)
                {
                    return null;
                }

                return collection;
            }

            return null;
        }

        private J1939MultiPacketCanFrameCollection CreateNewReceiveCollection(Messaging.IParameterGroup parameterGroup, string collectionId)
        {
            J1939MultiPacketCanFrameCollection collection;

            // Any entry already stored under this id, whether expired or being replaced by a new
            // BAM, moves to the discarded list so the host hears of it.
            if (_receiveCollections.ContainsKey(collectionId))
            {
                var expiredCol = _receiveCollections[collectionId];
                _receiveCollections.Remove(collectionId);
                _expiredReceiveCollections.Add(expiredCol);
            }

            if (parameterGroup is ConnectionManagementBam)
            {
                collection = J1939MultiPacketCanFrameCollection.FromBam(parameterGroup as ConnectionManagementBam);
            }
            else if (parameterGroup is ConnectionManagementRts)
            {
                collection = J1939MultiPacketCanFrameCollection.FromRts(parameterGroup as ConnectionManagementRts);
            }
            else
            {
                throw new Messaging.MultiPacketException(parameterGroup.ToCanIdentifier(), "ParameterGroup must be of type BAM or RTS");
            }

            _receiveCollections.Add(collectionId, collection);

            return collection;
        }
        
        private Messaging.IParameterGroup ValidateFirstFrame(CanFrame canFrame)
        {
            var pg = _host.ParameterGroupFactory.Create(canFrame);

            if (!(pg is ConnectionManagementBam ) && !(pg is ConnectionManagementRts ))
            {
                throw new Messaging.MultiPacketException(canFrame.Id, "First frame for a collection must a BAM or RTS");
            }

            return pg;
        }

        /// <summary>
        /// Each discarded collection goes to the host with source info rebuilt from its frames and
        /// connection method. The list is then emptied, so no collection is reported twice.
        /// </summary>
        private void NotifyExpiredCollections()
        {
            foreach (var expiredcol in _expiredReceiveCollections)
            {
                _host.OnParameterGroupDiscarded(expiredcol, new SourceInfo(expiredcol.CanFrames, expiredcol.ConnectionMethod));
            }

            _expiredReceiveCollections.Clear();
        }

        /// <summary>
        /// Timer callback, run under the same lock as receive and write. Each pass sends at most
        /// one data frame for each transfer that HasFrameToTransmit allows. An error on one
        /// transfer is logged, and the other transfers go on.
        /// </summary>
        private void CheckTransmitQueue(object sender, ElapsedEventArgs e)
        {
            lock (_transmitCollections)
            {
                foreach (var transmitCollection in _transmitCollections.Where(t => t.HasFrameToTransmit()))
                {
                    try
                    {
                        var nextPg = transmitCollection.GetNextDataTransferParameterGroup();
                        _logger?.LogDebug("{collectionId} ConnectionManagement about to transmit frame {frameNr}, DataTransferPg: {dataTransferPg}, stopWatch: {stopWatch}", transmitCollection.CollectionId, transmitCollection.NextFrameNumber - 1, nextPg.ToText(),_stopwatch.ElapsedMilliseconds - _stopwatchMem);
                        _stopwatchMem = _stopwatch.ElapsedMilliseconds;
                        Write(nextPg);
                        // Math.Max(50, 0) is 50, so the transfer's next transmit time is set 50 ms
                        // after this frame.
                        transmitCollection.NextTransmitTime = SystemTime.Now.AddMilliseconds(Math.Max(50, 0));
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "Error when transmitting MuliPacketCollectionId: {collectionId}", transmitCollection.CollectionId);
                    }
                }

                // ToList copies the matches so the list can be modified during the loop. An expired
                // transfer (no CTS, or an error) is dropped as well.
                foreach (var finishedCollection in _transmitCollections.Where(t => t.IsComplete || t.IsExpired).ToList())
                {
                    _logger?.LogDebug("Remove finished transmitCollection {finishedCollectionId}", finishedCollection.CollectionId);

                    _transmitCollections.Remove(finishedCollection);
                }

                // With nothing queued the timer stops, and the next multi-frame HandleWrite starts
                // it again.
                if(!_transmitCollections.Any())
                {
                    _sendQueueTimer.Stop();
                }
            }
        }

        private void Write(Messaging.IParameterGroup pg)
        {
            if(SilentMode)
            {
                _logger?.LogInformation("ConnectionManagementTransportHandler should have written PGN {pgn} but is in silent mode", pg.Pgn);
                return;
            }

            // Every group written here goes out as one CAN frame, built from its identifier, data
            // and extended flag.
            var canFrames = new[] { new CanFrame(pg.ToCanIdentifier(), pg.GetData(), pg.IsExtended) };

            foreach (var canFrame in canFrames)
            {
                _host.Write(canFrame);
            }            
        }

        /// <summary>
        /// Expired entries are copied to a list first because the dictionary is modified while they
        /// are removed. They then wait in _expiredReceiveCollections for the discarded notice.
        /// </summary>
        private void UpdateExpiredCollections()
        {
            foreach (var c in _receiveCollections.Where(kvp => kvp.Value.IsExpired).Select(c => c.Value).ToList())
            {
                _receiveCollections.Remove(c.CollectionId);
                var sourceInfo = new SourceInfo((c.CanFrames), ConnectionMethod.None);
                sourceInfo.AddWarning($"{c.CollectionId} Multipacket collection expired before completion");
                _expiredReceiveCollections.Add(c);
            }
        }
    }
}
