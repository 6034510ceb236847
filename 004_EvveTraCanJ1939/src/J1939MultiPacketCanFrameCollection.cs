/*
 * Reassembles one J1939 transport-protocol message from its data-transfer frames. A BAM or RTS
 * announcement creates the collection through FromBam or FromRts, which set the total size, the
 * frame count, a 1450 ms first-frame timeout and the announcement's timestamp. Each later frame
 * goes through AddCanFrame, which checks expiry against that frame's own timestamp, requires
 * sequence numbers starting at 1 and appends payload bytes until TotalBytes is reached. IsComplete
 * and IsExpired tell a caller whether to decode the collected data or discard it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;

namespace EvveTra.Can.J1939
{
    public class J1939MultiPacketCanFrameCollection : IMultiPacketCanFrameCollection
    {
        private readonly List<CanFrame> _canFrames = new List<CanFrame>();
        private readonly List<byte> _data = new List<byte>();
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<J1939MultiPacketCanFrameCollection>();
        /// <summary>
        /// Sequence number the next data-transfer frame must carry. It starts at 1 and advances
        /// only after a frame passes the sequence check.
        /// </summary>
        private int _currentFrameCounter = 1;
        /// <summary>
        /// Timestamp of the announcement or of the last data frame received. With the constructor
        /// defaults (MaxValue and a zero timeout), the expiry comparison stays false, so only the
        /// factory methods give the collection a working deadline.
        /// </summary>
        private DateTime _lastAddedFrameCanTimestamp = DateTime.MaxValue;
        private TimeSpan _nextFrameTimeoutMs;

        private bool _isExpired;


        public static J1939MultiPacketCanFrameCollection FromBam(ConnectionManagementBam bam)
        {
            // BAM goes through the FromPgn overload that throws InvalidIdentifierException when a
            // PDU2 PGN is paired with a destination other than J1939.GlobalAddress.
            return new J1939MultiPacketCanFrameCollection(CreateCollectionId(bam))
            {
                Id = J1939Id.FromPgn(bam.PgnToSend, bam.SourceAddress, bam.DestinationAddress, bam.Priority),
                TotalBytes = bam.TotalMessageSize,
                ExpectedFrameCount = bam.FrameCount,
                _nextFrameTimeoutMs = TimeSpan.FromMilliseconds(1450),
                _lastAddedFrameCanTimestamp = bam.Timestamp,
                ConnectionMethod = ConnectionMethod.Bam
            };
        }

        /// <summary>
        /// The RTS may announce a PDU2 group sent to one node; its identifier then keeps no
        /// destination.
        /// </summary>
        public static J1939MultiPacketCanFrameCollection FromRts(ConnectionManagementRts rts)
        {
            var id = J1939Id.FromPgn(rts.PgnToSend, rts.SourceAddress);
            id.Priority = rts.Priority;
            // This assignment takes effect only for a PDU1 PGN. For PDU2 the setter ignores it,
            // and DestinationAddress reads 0xFF.
            id.DestinationAddress = rts.DestinationAddress;
            return new J1939MultiPacketCanFrameCollection(CreateCollectionId(rts))
            {
                Id = id,
                TotalBytes = rts.TotalMessageSize,
                ExpectedFrameCount = rts.FrameCount,
                _nextFrameTimeoutMs = TimeSpan.FromMilliseconds(1450),
                _lastAddedFrameCanTimestamp = rts.Timestamp,
                ConnectionMethod = ConnectionMethod.RtsCts
            };
        }


        /// <summary>
        /// SA and DA are joined with a ':' separator, so for example SA 1 with DA 23 gives "1:23"
        /// and SA 12 with DA 3 gives "12:3".
        /// </summary>
        public static string CreateCollectionId(IIdentifier id)
        {
            return $"{id.SourceAddress}:{id.DestinationAddress}";
        }


        public J1939MultiPacketCanFrameCollection(string collectionId)
        {
            CollectionId = collectionId;
        }


        public bool IsNew { get; private set; }
        public string CollectionId { get; private set; }
        public IEnumerable<CanFrame> CanFrames => _canFrames;
        public int CurrentByteCount => _data.Count();
        public ConnectionMethod ConnectionMethod { get; set; }

        public bool IsExpired
        {
            // A complete collection never reports expired, even if the last check set the flag.
            get { return IsComplete == false && _isExpired; }
        }

        /// <summary>
        /// A TotalBytes of zero never counts as complete, so a collection made by the bare
        /// constructor stays incomplete.
        /// </summary>
        public bool IsComplete => TotalBytes > 0 && TotalBytes == CurrentByteCount;
        public IIdentifier Id { get; protected set; }
        public IEnumerable<byte> Data => _data;
        public int TotalBytes { get; set; }
        public byte ExpectedFrameCount { get; set; }


        

       public void UpdateIsExpired(CanFrame canFrame)
        {
            // Expiry is judged in CAN time, not wall time. With an announcement at t=0 and the
            // 1450 ms timeout, a frame stamped at 1.5 s sets the flag.
            _isExpired = _lastAddedFrameCanTimestamp.Add(_nextFrameTimeoutMs) < canFrame.Timestamp;
        }

      
        public void IncreaseTimeout(TimeSpan timeout)
        {
            // This adds to whichever timeout is current. The next data frame resets the timeout to
            // 750 ms, which discards the increase.
            _nextFrameTimeoutMs = _nextFrameTimeoutMs.Add(timeout);
        }

        public void AddCanFrame(IParameterGroup parameterGroup, CanFrame canFrame)
        {


            // make sure that the collection is not expired
            UpdateIsExpired(canFrame);

            // make sure that collection isn't exired
            if (_isExpired)
            {
                throw new MultiPacketFrameExpiredException(Id.Pgn, "Cannot add CanFrame to an expired collection");
            }
            

            // Only data-transfer frames (PGN 0xEB00) change the collection. Any other parameter
            // group leaves it as it was, though its timestamp has already been used for the expiry
            // check above.
            if (parameterGroup.Pgn == 0xEB00)
            {

                // After the first data frame, the allowed gap between frames narrows from 1450 ms
                // to 750 ms.
                _nextFrameTimeoutMs = TimeSpan.FromMilliseconds(750);
                _lastAddedFrameCanTimestamp = canFrame.Timestamp;
                // The frame is stored and the timer refreshed before the sequence check. An
                // out-of-order frame therefore still appears in CanFrames, then throws with the
                // counter unchanged.
                _canFrames.Add(canFrame);

                var dt = parameterGroup as DataTransferPg;

                if (dt.SequenceNumber != _currentFrameCounter)
                {
                    throw new MultiPacketSequenceException(Id.Pgn,
                        $"Received sequence number { dt.SequenceNumber } when expecting { _currentFrameCounter }");
                }


                // figure out how many extra bytes we have in the data
                var extraByteCount = TotalBytes - CurrentByteCount;

                // add only the bytes we need
                _data.AddRange(dt.Payload.Take(extraByteCount));

                // Take of the remaining count drops the 0xFF padding of the final packet: with
                // TotalBytes 17, frames add 7, then 7, then 3 of their 7 bytes. A frame after
                // completion adds no bytes but still advances this counter.
                _currentFrameCounter++;

                // The logged frame count is already the next expected number, one past the frame
                // just added.
                _logger?.LogDebug( $"Added canFrame to collection {CollectionId}, currentByteCount: {CurrentByteCount}, frameCount: {_currentFrameCounter}, dt: {dt.ToText()}");

            }
        }


    }
}
