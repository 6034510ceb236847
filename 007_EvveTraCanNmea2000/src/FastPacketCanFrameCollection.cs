/*
 * Rebuilds one fast-packet message from CAN frames passed one at a time to Add. The first frame
 * sets Id and TotalBytes from its header. Each later frame must carry a frame counter equal to the
 * number of frames stored before it, or its data is skipped. Payload bytes build up in _data until
 * their count reaches TotalBytes, which makes IsComplete true. Frame timestamps feed IsExpired and
 * CurrentInterframeDuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Abstractions;
using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;

namespace EvveTra.Can.Nmea2000
{
    public class FastPacketCanFrameCollection : IMultiPacketCanFrameCollection
    {
        public const int InterFrameDefaultTimeoutMs = 750;

        /// <summary>
        /// Joins PGN, source address, sequence counter, PS and destination address as text with no
        /// separators. Decode reads the sequence counter from every frame, first or later, so all
        /// frames of one message map to one key. A message with the next sequence counter gets a
        /// new key.
        /// </summary>
        public static string CreateCollectionId(CanFrame canFrame)
        {
            var id = J1939Id.FromCanFrame(canFrame);
            var info = FastPacketEncoder.Decode(canFrame);
            return $"{id.Pgn}{id.SourceAddress}{info.SequenceCounter}{id.PS}{id.DestinationAddress}";
        }

        public string CollectionId { get; private set; }

        public IEnumerable<CanFrame> CanFrames => _canFrames;

        public int CurrentByteCount => Data.Count();

        public bool IsDiscarded { get; set; }

        public bool IsExpired { get; private set; }

        private readonly List<CanFrame> _canFrames = new List<CanFrame>();
        private readonly List<byte> _data = new List<byte>();
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<FastPacketCanFrameCollection>();

        private DateTime _lastAddedFrameTimestamp = DateTime.MinValue;
        public TimeSpan FrameTimeout { get; set; } = TimeSpan.FromMilliseconds(InterFrameDefaultTimeoutMs);

        public TimeSpan CurrentInterframeDuration
        {
            get
            {
                // Subtracting the clock offset stored at Add turns this into local time elapsed
                // since that Add. For example, a frame stamped 0.000 s added at 0.200 s stores 200
                // ms, so at 0.500 s this returns 300 ms. After a skipped frame resets the
                // timestamp to MinValue, the result becomes very large.
                if (!IsComplete)
                    return SystemTime.Now - _lastAddedFrameTimestamp - _lastAddedFrameComputerTimeDiff;
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// The non-zero check keeps a collection with no first frame (TotalBytes 0, no data) from
        /// counting as complete. A first frame that declares 0 bytes also never completes.
        /// </summary>
        public bool IsComplete => TotalBytes != 0 && TotalBytes == CurrentByteCount;

        public IIdentifier Id { get; protected set; }

        public IEnumerable<byte> Data => _data;

        public int TotalBytes { get; set; }

        private TimeSpan _lastAddedFrameComputerTimeDiff;

        public FastPacketCanFrameCollection(string collectionId)
        {
            CollectionId = collectionId;
        }

        public void Add(CanFrame canFrame)
        {
            // The frame is stored before any check, so on the first call IsFirstFrame sees exactly
            // one frame. Frames that fail later checks still stay in the list.
            _canFrames.Add(canFrame);
            
            if (IsFirstFrame())
            {
                _lastAddedFrameTimestamp = canFrame.Timestamp;
                _lastAddedFrameComputerTimeDiff = SystemTime.Now - canFrame.Timestamp; // Sometime the timestamps arrive in bulk and the last frame is placed in the correct time of it being received.
                HandleFirstFrame(canFrame);
                return;
            }

            if (IsDiscarded)
                throw new FastPacketException(Id, "Cannot add can frames to an discarded collection");
            // Compares frame timestamps rather than the local clock. With the 750 ms default, a
            // frame stamped 751 ms after the previous one sets IsExpired. Nothing clears it, and
            // the frame's data is still processed. After a MinValue reset, the next frame always
            // trips this.
            if (_lastAddedFrameTimestamp.Add(FrameTimeout) < canFrame.Timestamp)
            {
                IsExpired = true;
            }

            _lastAddedFrameTimestamp = canFrame.Timestamp;
            _lastAddedFrameComputerTimeDiff = SystemTime.Now - canFrame.Timestamp; // Sometime the timestamps arrive in bulk and the last frame is placed in the correct time of it being received.

            HandleSucceedingFrames(canFrame);
        }

        private bool IsFirstFrame()
        {
            return _canFrames.Count() == 1;
        }

        private void HandleFirstFrame(CanFrame canFrame)
        {
            Id = J1939Id.FromCanFrame(canFrame);
            var info = FastPacketEncoder.Decode(canFrame);
        
            // When this throws, the frame has already been stored and Id set.
            if (!info.IsFirstPacket)
                throw new FastPacketException(Id, $"Expected first fast packet frame but received frame number {info.FrameCounter}");

            // The header length is one byte, so TotalBytes ranges from 0 to 255.
            TotalBytes = info.ExpectedTotalByteCount;
            AddData(info);
        }

        private void HandleSucceedingFrames(CanFrame canFrame)
        {
            var info = FastPacketEncoder.Decode(canFrame);
            // The first frame counts as 0, so the second frame must carry 1. A mismatched frame
            // stays in _canFrames, so the expected counter keeps rising for later frames. It also
            // resets the timestamp, which makes the next Add mark the collection expired.
            if (info.FrameCounter != _canFrames.Count - 1)
            {
                _logger?.LogInformation($"Expected framecounter { _canFrames.Count()-1} but received {info.FrameCounter}, CollectionId {CollectionId}");
                _lastAddedFrameTimestamp = DateTime.MinValue;
                return; // Ignore for now
            }

            AddData(info);
        }

        private void AddData(FastPacketInfo info)
        {
            // Caps the payload at TotalBytes. For example, with TotalBytes 10, the first frame
            // adds 6 bytes; a second frame with 7 bytes then adds only 4. Once the payload is
            // complete, later frames add nothing.
            var bytesLeftToAdd = TotalBytes - CurrentByteCount;
            if (info.Data.Length > bytesLeftToAdd)
            {
                // Last packet in last Frame can contain data out of bounds, removing them
                var removedData = info.Data.Take(bytesLeftToAdd).ToArray();
                _data.AddRange(removedData);
                return;
            }
            _data.AddRange(info.Data);
        }
    }
}
