/*
 * Holds one AC line's measurements and converts them between scaled engineering values and the raw
 * integers sent on the bus. The four 16-bit quantities and the power factor are kept as raw fields
 * and exposed through double properties that multiply by the resolution on read and divide on
 * write, so the raw field is what gets encoded. SetData decodes one record at a given offset and
 * returns the offset after it, which lets the status parameter groups chain several lines through
 * one buffer. GetData produces the matching bytes, and GetKeyValues gives a readable view.
 */
using System;
using System.Collections.Generic;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.N2k.Ac;

namespace EvveTra.Can.Nmea2000.Pgns
{
    /// <summary>
    /// One 18-byte line record inside AC input and output status messages. Multi-byte fields are
    /// little-endian.
    /// </summary>
    public class AcLine
    {
        /// <summary>
        /// Upper nibble of the flag byte. It defaults to 0xFF, but the shift and byte cast in
        /// GetData keep only its low nibble, giving 0xF0.
        /// </summary>
        public byte NmeaReserver { get; set; } = 0xFF;
        /// <summary>
        /// Decoded from bits 0-1 of the flag byte.
        /// </summary>
        public AcLineType Line { get; set; }
        /// <summary>
        /// Decoded from bits 2-3 of the flag byte.
        /// </summary>
        public AcAcceptability Acceptability { get; set; }
        private ushort _voltage;
        private ushort _current;
        private ushort _frequency;
        private ushort _breakerSize;

        // Voltage	S	16 bit	1	0.01	V	0	0	64,255
        public double Voltage
        {
            // Raw 23000 reads as 230 V. The setter divides and truncates toward zero, so a
            // quotient that lands just below an integer loses one count.
            get { return _voltage * 0.01; }
            set { _voltage = (ushort)(value / 0.01); }
        }

        public double Current
        {
            // Resolution 0.1 A, so raw 125 reads as 12.5 A.
            get { return _current * 0.1; }
            set { _current = (ushort)(value / 0.1); }
        }

        public double Frequency
        {
            // Resolution 0.01 Hz, so raw 5000 reads as 50 Hz.
            get { return _frequency * 0.01; }
            set { _frequency = (ushort)(value / 0.01); }
        }

        public double BreakerSize
        {
            // Resolution 0.1, so raw 300 reads as 30.
            get { return _breakerSize * 0.1; }
            set { _breakerSize = (ushort)(value / 0.1); }
        }

        /// <summary>
        /// Raw unsigned 32-bit values with no scaling; GetKeyValues labels both in W.
        /// </summary>
        public uint RealPower { get; set; }
        public uint ReactivePower { get; set; }

        private byte _powerFactor;
        public double PowerFactor
        {
            // One byte at resolution 0.01, so raw 0 to 255 covers 0 to 2.55.
            get { return _powerFactor * 0.01; }
            set { _powerFactor = (byte)(value / 0.01); }
        }

        /// <summary>
        /// 1 flag byte, 4 ushort fields (8 bytes), 2 uint fields (8 bytes) and 1 power-factor byte
        /// make 18 bytes.
        /// </summary>
        public static int ByteSize = 18;
        public int SetData(byte[] data, int ix)
        {
            Line =  (AcLineType) ( (data[ix]) & 0x03);
            Acceptability = (AcAcceptability) ((data[ix] >> 2) & 0x03);
            NmeaReserver =  (byte)(( (data[ix] >> 4) & 0x0F));
            // Each pair is low byte first. Bytes 0x10 and 0x5A at ix+1 and ix+2 give 0x5A10 =
            // 23056, which reads as 230.56 V.
            _voltage = (ushort)(data[ix + 2] << 8 | data[ix + 1]);
            _current = (ushort)(data[ix + 4] << 8 | data[ix + 3]);
            _frequency = (ushort)(data[ix + 6] << 8 | data[ix + 5]);
            _breakerSize = (ushort)(data[ix + 8] << 8 | data[ix + 7]);
            // Shifting the top byte in int arithmetic can set the sign bit, but the unchecked uint
            // cast keeps the same 32 bits, so 0xFF in the top byte still yields a value of at
            // least 0xFF000000.
            RealPower = (uint)(data[ix + 12] << 24 | data[ix + 11] << 16 | data[ix + 10] << 8 | data[ix + 9]);
            ReactivePower = (uint)(data[ix + 16] << 24 | data[ix + 15] << 16 | data[ix + 14] << 8 | data[ix + 13]);
            _powerFactor = data[ix + 17];
            // The record reads indices ix through ix + 17, so the buffer must hold at least ix +
            // 18 bytes or an IndexOutOfRangeException is thrown.
            return ix + ByteSize;
        }

        /// <summary>
        /// Relies on BitConverter, which produces little-endian output only on little-endian hosts.
        /// </summary>
        public IEnumerable<byte> GetData()
        {
            // The flag byte reverses the decoding masks, and because & binds tighter than |, each
            // field is masked before being combined.
            var r =  new List<byte>()
            {
                (byte) ((NmeaReserver << 4) | ((byte)Acceptability << 2) & 0x0C | (byte)Line & 0x03)
            };
            r.AddRange(BitConverter.GetBytes(_voltage));
            r.AddRange(BitConverter.GetBytes(_current));
            r.AddRange(BitConverter.GetBytes(_frequency));
            r.AddRange(BitConverter.GetBytes(_breakerSize));
            r.AddRange(BitConverter.GetBytes(RealPower));
            r.AddRange(BitConverter.GetBytes(ReactivePower));
            r.Add(_powerFactor);
            return r;
        }

        public IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"Line", $"{Line}"},
                {"Acceptability", $"{Acceptability}"},
                {"NmeaReserver", $"{NmeaReserver}"},
                {"Voltage", $"{Voltage}V"},
                {"Current", $"{Current}A"},
                {"Frequency", $"{Frequency}Hz"},
                {"RealPower", $"{RealPower}W"},
                {"ReactivePower", $"{ReactivePower}W"},
                {"PowerFactor", $"{PowerFactor}"},

            };
        }

    }
}
