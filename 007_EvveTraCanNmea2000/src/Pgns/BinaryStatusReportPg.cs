/*
 * Packs and unpacks a bank of 28 two-bit switch states, plus an instance byte, into one eight-byte
 * frame. GetData builds the 56 status bits through a BitArray, and SetData slices each payload
 * byte into four states. GetKeyValues lists the states numbered from 1.
 */
using System.Collections;

using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.BinaryStatusReport;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.BinaryStatusReport)]
    public class BinaryStatusReportPg : J1939ParameterGroupBase
    {
        public byte BankInstance { get; set; }

        public override bool IsSingleFrame => true;

        public override Priority DefaultPriority => Priority.OtherControlMessage;

        public BinarySwitchStatus[] StatusList { get; set; } = new BinarySwitchStatus[28];

        /// <summary>
        /// Starts every entry as Unavailable, whose encoding sets both bits, so slots that are
        /// never assigned are sent as all ones.
        /// </summary>
        public BinaryStatusReportPg()
        {
            StatusList = new BinarySwitchStatus[28];
            for (var i = 0; i < StatusList.Length; i++)
            {
                StatusList[i] = BinarySwitchStatus.Unavailable;
            }
        }

        public override byte[] GetData()
        {
            var data = new byte[8];
            data[0] = BankInstance;

            // Seven bytes of 8 bits hold exactly 28 states of two bits each. A StatusList longer
            // than 28 entries would index past the end of the BitArray and throw.
            var dataBits = new BitArray(8 * 7);
            var dataBitsIdx = 0;
            foreach (var status in StatusList)
            {
                // Status i becomes the bit pair at 2i and 2i+1. The lower bit is set for On or
                // Unavailable, and the upper bit for Error or Unavailable.
                var onOffBit = status == BinarySwitchStatus.On || status == BinarySwitchStatus.Unavailable;
                var ambiguityInProcessBit = status == BinarySwitchStatus.Error || status == BinarySwitchStatus.Unavailable;

                dataBits[dataBitsIdx] = onOffBit;
                dataBits[dataBitsIdx + 1] = ambiguityInProcessBit;

                dataBitsIdx = dataBitsIdx + 2;
            }

            // BitArray.CopyTo fills each byte from its least significant bit, so status 0 lands in
            // bits 0-1 of data[1] and status 3 in bits 6-7.
            dataBits.CopyTo(data, 1);

            return data;
        }

        public override void SetData(byte[] data)
        {
            BankInstance = data[0];

            var currBit = 0;
            for (var i = 1; i < 8; i++)
            {
                // Each of bytes 1-7 yields four states, low bits first, in the same order GetData
                // uses; the two-bit value is cast straight to the enum. This needs an eight-byte
                // array and a StatusList of at least 28 entries.
                StatusList[currBit] = (BinarySwitchStatus)(data[i] & 0x3);
                StatusList[currBit + 1] = (BinarySwitchStatus)((data[i] >> 2) & 0x3);
                StatusList[currBit + 2] = (BinarySwitchStatus)((data[i] >> 4) & 0x3);
                StatusList[currBit + 3] = (BinarySwitchStatus)((data[i] >> 6) & 0x3);
                currBit = currBit + 4;
            }
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var data = new KeyValueCollection
            {
                {"BankInstance", $"{BankInstance}"}
            };

            var idx = 1;
            foreach (var status in StatusList)
            {
                data.Add($"Status {idx}", $"{status}");
                idx++;
            }

            return data;
        }

        public override string GetName()
        {
            return "Binary Status Report";
        }

        public override int GetFieldSize(int fieldNumber)
        {
            throw new System.NotImplementedException();
        }

        public override object GetFieldValue(int fieldNumber)
        {
            throw new System.NotImplementedException();
        }

        public override bool SetFieldValue(int fieldNumber, byte[] value)
        {
            throw new System.NotImplementedException();
        }
    }
}
