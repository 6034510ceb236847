/*
 * Encodes a switch bank command as a bank instance byte followed by 28 two-bit switch states
 * packed into seven bytes. GetData builds the bits with a BitArray, two bits per switch in list
 * order. SetData unpacks the bytes four switches at a time, starting from the lowest bits.
 */
using System.Collections;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(127502)]
    public class SwitchBankControlPg : J1939ParameterGroupBase
    {
        public byte BankInstance { get; set; }

        public override bool IsSingleFrame { get; } = true;

        public override Priority DefaultPriority { get; } = Priority.BinaryStatusMessage;

        /// <summary>
        /// The constructor replaces this array and fills all 28 entries with NoAction, so no entry
        /// is left at the enum default.
        /// </summary>
        public SwitchBankControl[] SwitchList { get; set; } = new SwitchBankControl[28];

        public SwitchBankControlPg()
        {
            SwitchList = new SwitchBankControl[28];
           
            for (int i = 0; i < SwitchList.Length; i++)
            {
                SwitchList[i] = SwitchBankControl.NoAction;
            }
        }

        public override byte[] GetData()
        {
            var data = new byte[8];
            data[0] = BankInstance;
            // 28 × 2 = 56 bits, which is exactly bytes 1–7. BitArray.CopyTo puts bit 0 in the
            // least significant bit of data[1].
            var bitArray = new BitArray(28*2);
            var index = 0;
            foreach (var switchValue in SwitchList)
            {
                // Pattern, low bit first: On gives 1/0, Reserved gives 0/1, NoAction gives 1/1,
                // and any other value gives 0/0.
                bitArray[index] = switchValue == SwitchBankControl.On || switchValue == SwitchBankControl.NoAction;
                bitArray[index + 1] = switchValue == SwitchBankControl.Reserved || switchValue == SwitchBankControl.NoAction;
                index += 2;
            }
            bitArray.CopyTo(data, 1);
            return data;
        }

        public override void SetData(byte[] data)
        {
            BankInstance = data[0];
            int switchListIndex = 0;
            for (int i = 1; i < 8; i++)
            {
                // Each byte holds four switches, from the lowest bit pair up. For example, 0xE4 =
                // 11 10 01 00 gives the four switches the values 0, 1, 2 and 3. The input must
                // have eight bytes.
                SwitchList[switchListIndex] = (SwitchBankControl)(data[i] & 3);
                SwitchList[switchListIndex + 1] = (SwitchBankControl)((data[i] >> 2) & 3);
                SwitchList[switchListIndex + 2] = (SwitchBankControl)((data[i] >> 4) & 3);
                SwitchList[switchListIndex + 3] = (SwitchBankControl)((data[i] >> 6) & 3);
                switchListIndex += 4;
            }
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var keyValue = new KeyValueCollection
            {
                {nameof(BankInstance), $"{BankInstance}"}
            };

            // Keys are numbered from 1, "Status 1" to "Status 28".
            int i = 1;
            foreach (var switchBankControl in SwitchList)
            {
                keyValue.Add( $"Status {i}", $"{switchBankControl}");
                i++;
            }
            return keyValue;
        }

        public override string GetName()
        {
            return "Binary Switch Control Report";
        }
    }
}
