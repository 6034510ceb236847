/*
 * Reassembles multi-frame fast-packet messages from incoming CAN frames, and splits outgoing
 * parameter groups into frames. Each received frame first triggers a sweep of expired or discarded
 * collections; the frame is then decoded and added to the collection for its collection id. A
 * completed collection is removed and turned into a parameter group by the host's factory.
 * Collections dropped by the sweep, by a repeated first frame or by a fast-packet error are queued
 * in a shared list and reported to the host from the finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;

namespace EvveTra.Can.Nmea2000.Handlers
{
    public class FastPacketTransportHandler : IParameterGroupTransportHandler
    {
        /// <summary>
        /// In-progress reassemblies, at most one per collection id; a new first frame for an id
        /// replaces the open one.
        /// </summary>
        private readonly Dictionary<string, FastPacketCanFrameCollection> _collections
            = new Dictionary<string, FastPacketCanFrameCollection>();

        /// <summary>
        /// Dropped collections waiting to be reported, each paired with the warnings the host
        /// receives; emptied by NotifyExpiredCollections.
        /// </summary>
        private readonly List<Tuple<FastPacketCanFrameCollection, SourceInfo>> _discardedCollections =
            new List<Tuple<FastPacketCanFrameCollection, SourceInfo>>();

        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<FastPacketTransportHandler>();
        private readonly object _writeLock = new object();

        /// <summary>
        /// Read only in Loose mode: an open collection is dropped once its current inter-frame gap
        /// exceeds this, five seconds by default.
        /// </summary>
        public TimeSpan FastPacketLooseModeInterframeTimeout { get; set; } = TimeSpan.FromSeconds(5);
        
        private IParameterGroupTransportHandlerHost _host;
        public bool IsInitialized => _host != null;
        /// <summary>
        /// Strict drops collections that report IsExpired. Loose keeps them while the gap stays
        /// under the timeout, and delivers late completions with a warning.
        /// </summary>
        public FastPacketMode FastPacketMode { get; set; } = FastPacketMode.Strict;

        public void Initialize(IParameterGroupTransportHandlerHost host)
        {
            _host = host;
        }

        public bool CanHandleReceive(IIdentifier id)
        {
            return !_host.ParameterGroupFactory.GetIsSingleFrame((int) id.Pgn);
        }

        /// <summary>
        /// Accepts only destination-addressed writes of multi-frame groups; every other connection
        /// method is refused here.
        /// </summary>
        public bool CanHandleWrite(IParameterGroup parameterGroup, int destinationAddress, ConnectionMethod connectionMethod)
        {
            return connectionMethod == ConnectionMethod.Destination &&
                   !_host.ParameterGroupFactory.GetIsSingleFrame(parameterGroup.Pgn);
        }

        public (IParameterGroup, SourceInfo) HandleReceive(CanFrame canFrame,
            CanFrameReceivedContext context)
        {
            // Sweeps before adding, so a stale collection for this id is dropped rather than
            // extended by the new frame.
            UpdateExpiredCollections();

            var collectionId = FastPacketCanFrameCollection.CreateCollectionId(canFrame);
            var fastPacketInfo = FastPacketEncoder.Decode(canFrame);

            FastPacketCanFrameCollection collection;
            // A first frame arriving while a collection for the same id is still open ends the
            // earlier message; that collection is discarded and queued before the new one starts.
            if (fastPacketInfo.IsFirstPacket && _collections.ContainsKey(collectionId))
            {
                var existingCollection = _collections[collectionId];

                DiscardCollection(existingCollection,
                    "A fastpacket's first frame was received but " +
                    "and existing not completed fastpacket collection exists. " +
                    "Existing collection will be discarded in favour of a new collection");
            }
            
            if (fastPacketInfo.IsFirstPacket)
            {
                collection = new FastPacketCanFrameCollection(collectionId);

                _collections.Add(collectionId, collection);
            }
            else if (!_collections.TryGetValue(collectionId, out collection))
            {
                // A continuation frame with no open collection is ignored, for example when its
                // first frame was missed or its collection was already dropped. This return comes
                // before the try block, so collections queued by the sweep above are reported on a
                // later call.
                return (null, null);
            }

            try
            {
                collection.Add(canFrame);

                _logger?.LogDebug(
                    $"Adding canframe to fastpacket " +
                    $"collectionId {collection.CollectionId}, info: {collection.Id}");

                if (collection.IsComplete)
                {
                    _logger?.LogDebug(
                        $"Fastpacket is complete " +
                        $"{collection.CollectionId}, " +
                        $"info: {collection.Id}");

                    // Removed before decoding, so the next first frame for this id starts a clean
                    // collection.
                    _collections.Remove(collection.CollectionId);

                    var (parameterGroup, sourceInfo) = CreateParameterGroup(collection);

                    // In Loose mode, a message that finished after IsExpired became true is still
                    // delivered, flagged with a warning.
                    if (FastPacketMode == FastPacketMode.Loose && collection.IsExpired)
                    {
                        sourceInfo.AddWarning(
                            "Max interframe duration was exceeded, " +
                            "the fastpacket would considered discarded according to the NMEA specification");
                    }

                    return (parameterGroup, sourceInfo);
                }
            }
            catch (FastPacketException exception)
            {
                DiscardCollection(collection,
                    $"Fastpacket exception for pgn {exception.Id}, message {exception.Message}");

                _logger?.LogWarning(
                    $"Fastpacket exception for pgn {exception.Id}, message {exception.Message}");
            }
            catch (InvalidDataTransferTypeException exception)
            {
                var id = J1939Id.FromCanFrame(canFrame);

                _logger?.LogWarning(
                    $"Invalid datatransfer type {exception.Message}, id: {id}");
            }
            finally
            {
                
                // Reports everything queued during this call, including a collection dropped just
                // above, however the try block ended.
                NotifyExpiredCollections();
            }

            return (null, null);
        }

        public void HandleWrite(IParameterGroup parameterGroup, int destinationAddress,
            ConnectionMethod  connectionMethod)
        {
            var canFrames = FastPacketEncoder.Encode(parameterGroup);

            // A message's frames go out together. Mixed with a second writer's, eight of its
            // messages could pass in the middle of one and bring the 3-bit sequence counter round
            // to it, and receivers then discarded the message.
            lock (_writeLock)
            {
                foreach (var canFrame in canFrames)
                {
                    _host.Write(canFrame);
                }
            }
        }

        private (IParameterGroup, SourceInfo) CreateParameterGroup(FastPacketCanFrameCollection frameCollection)
        {
            IParameterGroup parameterGroup;
            // The warning list travels with the frames, so a decoding problem below still reaches
            // the receiver.
            var sourceInfo = new SourceInfo( frameCollection.CanFrames, ConnectionMethod.Destination);

            try
            {
                parameterGroup = _host.ParameterGroupFactory.Create(
                    frameCollection.Id, frameCollection.Data.ToArray(),
                    frameCollection.CanFrames.Last().Timestamp);
            }
            catch (CreateParameterGroupException exception)
            {
                // The exception carries whatever group was decoded, so a partly decoded message is
                // delivered with a warning instead of being dropped.
                parameterGroup = exception.ParameterGroup;
                sourceInfo.AddWarning($"An error occured when decoding parametergroup. Note that data may not be valid!. Exception details {exception.InnerException.Message}");
            }




            return (parameterGroup, sourceInfo);
        }

        private void DiscardCollection(FastPacketCanFrameCollection discardedCollection, string message)
        {
            discardedCollection.IsDiscarded = true;
            var sourceInfo = new SourceInfo( discardedCollection.CanFrames, ConnectionMethod.Destination);
            sourceInfo.AddWarning(message);

            _discardedCollections.Add(new Tuple<FastPacketCanFrameCollection, SourceInfo>(discardedCollection, sourceInfo));
            _collections.Remove(discardedCollection.CollectionId);
        }
        
        private void UpdateExpiredCollections()
        {
            IEnumerable<FastPacketCanFrameCollection> expiredCollections;

            // Strict drops what the collection itself reports as expired. Loose drops only when
            // the gap since the last frame exceeds the timeout: at the default 5 s, a 3 s gap
            // survives and a 6 s gap does not.
            if (FastPacketMode == FastPacketMode.Strict)
            {
                expiredCollections = _collections.Where(kvp => kvp.Value.IsExpired || kvp.Value.IsDiscarded).Select(c => c.Value);
            }
            else
            {
                expiredCollections = _collections.Where(kvp =>
                        kvp.Value.IsDiscarded ||
                        kvp.Value.CurrentInterframeDuration > FastPacketLooseModeInterframeTimeout)
                    .Select(c => c.Value);
            }

            foreach (var expiredCollection in expiredCollections)
            {
                _collections.Remove(expiredCollection.CollectionId);
                
                var sourceInfo = new SourceInfo( expiredCollection.CanFrames,
                    ConnectionMethod.Destination);

                sourceInfo.AddWarning($"Fastpacket expired before completion. FastpacketMode {FastPacketMode}");

                _discardedCollections.Add(new Tuple<FastPacketCanFrameCollection, SourceInfo>(
                    expiredCollection,
                    sourceInfo));
            }
        }

        private void NotifyExpiredCollections()
        {
            foreach (var discardedCollection in _discardedCollections)
            {
                _logger?.LogWarning(
                    $"Fastpacket discarded: {string.Join(", ", discardedCollection.Item2.Warnings)}");

                _host.OnParameterGroupDiscarded(discardedCollection.Item1, discardedCollection.Item2);
            }

            // Cleared after reporting, so each dropped collection is announced to the host once.
            _discardedCollections.Clear();
        }
    }
}
