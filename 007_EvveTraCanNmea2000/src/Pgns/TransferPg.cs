/*
 * Models a single-frame transfer parameter group holding a requested PGN and a list of device data
 * sets. Only RequestedPgn and the bytes returned by GetData reach the key/value view.
 */
using System.Collections.Generic;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.Transfer)]
    public class TransferPg : J1939ParameterGroupBase
    {
        public int RequestedPgn { get; set; }
        /// <summary>
        /// Null unless assigned; nothing in this class creates the list.
        /// </summary>
        public IList<TransferDataSet> DataSets { get; set; }



        public override bool IsSingleFrame { get { return true; } }

        public override Priority DefaultPriority { get { return Priority.DefaultProprietary; } }

        public override byte[] GetData()
        {
            
            return new byte[0];
        }

        public override void SetData(byte[] data)
        {
            
        }

        /// <summary>
        /// Per-device entry holding a data length, device identity fields and a raw payload.
        /// </summary>
        public class TransferDataSet
        {
            public byte DataLength { get; set; }

            public int Identity { get; set; }
            public byte FunctionInstance { get; set; }
            public byte DeviceInstance { get; set; }
            public byte DeviceClass { get; set; }
            /// <summary>
            /// Property name kept as spelled.
            /// </summary>
            public bool Reserver { get; set; }
            public bool SelfConfiguratable { get; set; }
            public byte IndustryGroup { get; set; }
            public byte DeviceClassInstance { get; set; }

            public byte[] Data { get; set; }

            public byte[] GetData()
            {
                return new byte[0];
            }

            public void SetData(byte[] data)
            {
                
            }
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                { nameof(RequestedPgn), $"{RequestedPgn}" },
                { "Data", $"{StringFormatting.ByteArrayToHexString(GetData(), "")}"},
            };
        }

        public override string GetName()
        {
            return "Transfer";
        }

    }
}
