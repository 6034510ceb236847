/*
 * Converts between parameter groups and fast-packet CAN frames. In the first data byte, the top 3
 * bits hold a sequence counter and the low 5 bits hold a frame counter; frame counter 0 marks the
 * first frame, whose second byte holds the total length. Encode builds frames in that layout. It
 * keeps a per-PGN-and-source counter in a static dictionary guarded by a lock, so consecutive
 * messages from one source get different sequence counters.
 */
using System;
using System.Collections.Generic;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000
{
    public static class FastPacketEncoder
    {
        public static FastPacketInfo Decode(CanFrame canFrame)
        {
            if (canFrame.Data.Length == 0)
                throw new ArgumentException("The given canframes contains no data");

            var info = new FastPacketInfo()
            {
                IsFirstPacket = (canFrame.Data[0] & 0b11111) == 0,
                SequenceCounter = (byte) (canFrame.Data[0] >> 5),
            };

            if (info.IsFirstPacket)
            {
                info.ExpectedTotalByteCount = canFrame.Data[1];
                // Payload size comes from Dlc, not from the array length. An 8-byte first frame
                // yields 6 payload bytes.
                info.Data = new byte[canFrame.Dlc - 2];
                Array.Copy(canFrame.Data, 2, info.Data, 0, canFrame.Dlc - 2);
            }
            else
            {
                info.FrameCounter = (byte)(canFrame.Data[0] & 0b11111);
                info.SequenceCounter = (byte) (canFrame.Data[0] >> 5);
                // A later frame yields Dlc-1 payload bytes, which is 7 for an 8-byte frame.
                info.Data = new byte[canFrame.Dlc - 1];
                Array.Copy(canFrame.Data, 1, info.Data, 0, canFrame.Dlc - 1);
            }

            return info;
        }

        private static readonly object _sequenceCounterLock = new object();
        private static readonly Dictionary<string, byte> _sequenceCounter = new Dictionary<string, byte>();

        public static IEnumerable<CanFrame> Encode(IParameterGroup parameterGroup) 
        {
            var key = $"{parameterGroup.Pgn}{parameterGroup.SourceAddress}";

            byte sequenceCounter = 0;
            lock (_sequenceCounterLock)
            {
                if (!_sequenceCounter.ContainsKey(key))
                {
                    _sequenceCounter.Add(key, 0);
                }

                _sequenceCounter[key]++;
                sequenceCounter = _sequenceCounter[key];
            }

            var data = parameterGroup.GetData();
            var length = data.Length;
            // 223 is 6 bytes in the first frame plus 31 × 7 bytes in frames counted 1 to 31, the
            // most a 5-bit frame counter can address.
            if (length > 223)
            {
                throw new FastPacketException(parameterGroup, $"A fastpacket cannot contain more than 223 bytes, this parametergroup has {length}" );
            }

            var canFrames = new List<CanFrame>();
            var datalist = new byte[8];

            datalist[0] = (byte)(sequenceCounter << 5);
            datalist[1] = (byte)length;
            // Unused payload bytes in the first frame stay 0. Later frames are padded with 255
            // instead.
            Array.Copy(data, 0, datalist, 2, Math.Min(length, 6));
            var frame = new CanFrame(parameterGroup.ToCanIdentifier(), datalist, true);

            canFrames.Add(frame);

            // For lengths under 6, bytesLeft is zero or negative, so only the first frame is sent.
            // A 16-byte payload goes out as 6 + 7 + 3 bytes in frames counted 0, 1 and 2, and the
            // last frame ends with 4 padding bytes.
            var bytesLeft = length - 6;
            var copyStart = 6;
            byte frameCounter = 1;

            while (bytesLeft > 0)
            {
                datalist = new byte[8] { 255, 255, 255, 255, 255, 255, 255, 255 };
                datalist[0] = (byte)(sequenceCounter << 5 | (frameCounter & 31));

                var toCopy = Math.Min(bytesLeft, 7);
                Array.Copy(data, copyStart, datalist, 1, toCopy);
                var subframe = new CanFrame(parameterGroup.ToCanIdentifier(), datalist, true);
                canFrames.Add(subframe);
                
                copyStart += toCopy;
                bytesLeft -= toCopy;
                frameCounter++;
            }

            return canFrames;
        }
    }
}
