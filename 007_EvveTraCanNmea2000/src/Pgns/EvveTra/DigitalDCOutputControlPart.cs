/*
 * Decodes and re-encodes one digital DC output channel's control block inside a larger message.
 * The block holds the base part's fields, then an 8-bit flag byte, a 16-bit dimmer value, and a
 * second flag byte with three soft-switching bits. Populate fills the properties from a buffer at
 * a given offset. GetData writes them back in the same order after the base bytes. GetKeyValues
 * turns them into name/value text on top of the base entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public class DigitalDCOutputControlPart : DCChannelControlPartBase
    {
        public bool TurnMosfetHighsideOn { set; get; }
        public bool ActivateDimmer { set; get; }
        public bool ActivateBlink { set; get; }
        public bool ResetMosfetHighsideFuse { set; get; }
        public bool ResetUnderCurrentAlarm { set; get; }
        public bool ResetOverCurrentAlarm { set; get; }
        public bool ResetIsolate { set; get; }
        public bool DisableChannel { set; get; }
        public UInt16 DimmerValue { set; get; }
        public bool SoftStart { set; get; }
        public bool SoftStop { set; get; }
        public bool SoftTransition { set; get; }

        /// <summary>
        /// Data must hold at least four bytes past the index returned by base.Populate; a shorter
        /// buffer throws IndexOutOfRangeException.
        /// </summary>
        public override int Populate(byte[] data, int controlStartIx)
        {
            var newIndex = base.Populate(data, controlStartIx);


            // BitArray bit 0 is the least significant bit of the byte, so a flag byte of 0x03 sets
            // TurnMosfetHighsideOn and ActivateDimmer and clears the other six flags.
            var bitArrayControl = new BitArray(new[] { data[newIndex] });
            TurnMosfetHighsideOn = bitArrayControl[0];
            ActivateDimmer = bitArrayControl[1];
            ActivateBlink = bitArrayControl[2];
            ResetMosfetHighsideFuse = bitArrayControl[3];
            ResetUnderCurrentAlarm = bitArrayControl[4];
            ResetOverCurrentAlarm = bitArrayControl[5];
            ResetIsolate = bitArrayControl[6];
            DisableChannel = bitArrayControl[7];
            // The dimmer value takes the two bytes directly after the flag byte, which is why the
            // second flag byte sits at newIndex + 3.
            DimmerValue = BitHelper.ToUInt16Lsb(data, newIndex + 1);

            // Only bits 0 to 2 of the second flag byte are read; its upper five bits are ignored.
            var bitArrayControl2 = new BitArray(new[] { data[newIndex + 3] });
            SoftStart = bitArrayControl2[0];
            SoftStop = bitArrayControl2[1];
            SoftTransition = bitArrayControl2[2];

            // The returned index is ControlPartBytesSize counted from controlStartIx, not the
            // number of bytes this method read, so that constant must cover the base fields plus
            // these four bytes.
            return controlStartIx + ControlPartBytesSize;
        }

        public override IEnumerable<byte> GetData()
        {
            var bitArrayControl = new BitArray(8);
            bitArrayControl[0] = TurnMosfetHighsideOn;
            bitArrayControl[1] = ActivateDimmer;
            bitArrayControl[2] = ActivateBlink;
            bitArrayControl[3] = ResetMosfetHighsideFuse;
            bitArrayControl[4] = ResetUnderCurrentAlarm;
            bitArrayControl[5] = ResetOverCurrentAlarm;
            bitArrayControl[6] = ResetIsolate;
            bitArrayControl[7] = DisableChannel;

            // Bits 3 to 7 stay false, so this byte carries only the three soft flags.
            var bitArrayControl2 = new BitArray(8);
            bitArrayControl2[0] = SoftStart;
            bitArrayControl2[1] = SoftStop;
            bitArrayControl2[2] = SoftTransition;

            // BitConverter.GetBytes writes DimmerValue in the host's byte order, which is low byte
            // first on little-endian machines.
            return base.GetData().Concat(bitArrayControl.ToByteArray()).Concat(BitConverter.GetBytes(DimmerValue)).Concat(bitArrayControl2.ToByteArray());

        }
        public override IKeyValueCollection GetKeyValues()
        {
            var basekvs = base.GetKeyValues();
            basekvs.Add(new KeyValueCollection
            {
                {nameof(TurnMosfetHighsideOn), $"{TurnMosfetHighsideOn}"},
                {nameof(ActivateDimmer), $"{ActivateDimmer}"},
                {nameof(ActivateBlink), $"{ActivateBlink}"},
                {nameof(ResetMosfetHighsideFuse), $"{ResetMosfetHighsideFuse}"},
                {nameof(ResetUnderCurrentAlarm), $"{ResetUnderCurrentAlarm}"},
                {nameof(ResetUnderCurrentAlarm), $"{ResetUnderCurrentAlarm}"},
                {nameof(ResetOverCurrentAlarm), $"{ResetOverCurrentAlarm}"},
                {nameof(ResetIsolate), $"{ResetIsolate}"},
                {nameof(DisableChannel), $"{DisableChannel}"},
                {nameof(DimmerValue), $"{DimmerValue}"},
                { nameof(SoftStart), $"{SoftStart}"},
                { nameof(SoftStop), $"{SoftStop}"},
                { nameof(SoftTransition), $"{SoftTransition}"}
            });

            return basekvs;
        }
    }
}
