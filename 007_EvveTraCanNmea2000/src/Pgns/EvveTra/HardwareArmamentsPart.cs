/*
 * Maps a variable-length block of flag bits: a version, a size, a channel count, one flag byte per
 * channel, three reserved bytes and four unit-wide flag bytes. Populate rebuilds the channel array
 * from the count found in the data. ToBytes writes the same layout and then overwrites the size
 * field with the real length. GetKeyValues shows the flags as binary strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public class HardwareArmamentsPart
    {
        #region Public properties

        public byte NumberOfPhysicalChannels { get; set; } = 16;
        
        public ushort Version { get; set; }
        public uint Size { get; private set; }
        public BitArray[] ChannelArmaments { get; set; }
        public BitArray UnitArmament { get; set; } = new BitArray(4);

        #endregion
        #region Life cycle

        /// <summary>
        /// Property initializers run before this body, so the array gets 16 entries of eight
        /// cleared bits each. Size stays 0 until Populate sets it.
        /// </summary>
        public HardwareArmamentsPart() {
            ChannelArmaments = new BitArray[NumberOfPhysicalChannels];
            for (int i = 0; i < NumberOfPhysicalChannels; i++) {
                ChannelArmaments[i] = new BitArray(new byte[] {0});
            }
        }       

        #endregion
        #region Methods

        /// <summary>
        /// Offsets from startIx are: version at 0, Size at 4, channel count at 8, N channel bytes
        /// from 9, three reserved bytes, then unit bytes at 12 + N.
        /// </summary>
        internal int Populate(byte[] data, int startIx) {
            Version = BitConverter.ToUInt16(data, startIx);
            Size = BitConverter.ToUInt32(data, startIx + 4);
            NumberOfPhysicalChannels = data[startIx + 8];
            ChannelArmaments = new BitArray[Convert.ToInt32(NumberOfPhysicalChannels)];
            var ix = startIx + 9;
            for (int i = 0; i < NumberOfPhysicalChannels; i++) {
                ChannelArmaments[i] = new BitArray(new byte[] { data[ix] });
                ix++;
            }
            //Skip reserved bytes
            ix += 3;
            UnitArmament = new BitArray(new byte[] { data[ix], data[ix + 1], data[ix + 2], data[ix + 3] });
            // The return value follows the declared Size rather than the bytes actually read.
            return startIx + Convert.ToInt32(Size);
        }

        public IKeyValueCollection GetKeyValues() {
            return new KeyValueCollection {
                {"Version", $"{Version}"},
                {"Size", $"{Size}"},
                {"NumberOfPhysicalChannels", $"{NumberOfPhysicalChannels}"},
                {"ChannelArmaments", ChannelArmaments.Where(c => c != null).ToArray().ToBinaryString()},
                {"UnitArmament", UnitArmament.ToBinaryString()}
            };
        }

        internal IEnumerable<byte> ToBytes() {
            var result = BitConverter.GetBytes(Version)
                .Concat(new byte[] { 0xff, 0xff })
                .Concat(BitConverter.GetBytes(Size))
                .Concat(new[] { NumberOfPhysicalChannels });

            for (int i = 0; i < ChannelArmaments.Length; i++) {
                var bytes = new byte[1];
                ChannelArmaments[i].CopyTo(bytes, 0);
                result = result.Concat(bytes);
            }
            result = result.Concat(new byte[] { 0xff, 0xff, 0xff });
            var unitBytes = new byte[4];
            UnitArmament.CopyTo(unitBytes, 0);
            result = result.Concat(unitBytes);
            var listTemp = result.ToList();
            
            // Bytes 4–7 receive the real length, 16 plus one byte per ChannelArmaments entry, for
            // example 32 for 16 channels. The Size property itself is not changed.
            var sizeBytes = BitConverter.GetBytes((uint) result.Count());
            listTemp[4] = sizeBytes[0];
            listTemp[5] = sizeBytes[1];
            listTemp[6] = sizeBytes[2];
            listTemp[7] = sizeBytes[3];

            return listTemp;
        }        
        
        #endregion
    }
}
