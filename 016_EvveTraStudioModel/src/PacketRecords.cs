/*
 * Concrete packet and record types: component packets use group function 0x02 and carry id and
 * version records, while property packets use 0x03 and carry a list of property values for each
 * net list id. PropertyData turns one property into bytes, a 4-byte id followed by the value
 * encoded by the property's data type. The ToString methods give hex dumps of the same fields for
 * inspection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Text;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Studio.Model
{
    public class ComponentTransferPacket : TransferPacket<ComponentRecord>
    {
        public ComponentTransferPacket(ushort id) : base(0x02, id)
        {

        }
    }

    public class ComponentRecord : PacketRecord
    {
        public uint Value { get; private set; }

        public byte Version { get; private set; }

        public ComponentRecord(uint value, byte version)
        {
            Value = value;
            Version = version;
        }
    }

    public class ComponentPropertiesTransferPacket : TransferPacket<ComponentPropertiesRecord>
    {
        public ComponentPropertiesTransferPacket(ushort id) : base(0x03, id)
        {

        }
    }

    public class ComponentPropertiesRecord : PacketRecord
    {
        public uint NetListId { get; private set; }
        public List<PropertyData> Properties { get; private set; }

        public ComponentPropertiesRecord(uint netListId)
        {
            NetListId = netListId;
            Properties = new List<PropertyData>();
        }

        /// <summary>
        /// Starts with the type name from object.ToString, since PacketRecord does not override it.
        /// Then prints the id and the property count, cast to ushort, as hex of their BitConverter
        /// bytes.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(base.ToString() + "\n");
            sb.AppendFormat("Netlist Id: {0}\n", BitConverter.GetBytes(NetListId).ToHexString());
            sb.AppendFormat("Property Count: {0}\n", BitConverter.GetBytes((ushort)Properties.Count).ToHexString());
            foreach (var property in Properties)
            {
                sb.Append(property.ToString());
            }

            return sb.ToString();
        }
    }

    public class  PropertyData : IDataGenerator
    {
        public uint Id { get; private set; }
        public Property Property { get; private set; }

        public PropertyData(uint id, Property property)
        {
            Id = id;
            Property = property;
        }

        public int ByteSize
        {
            get
            {
                // Four bytes for the id plus the value's bits rounded up to whole bytes, e.g. 12
                // bits gives 4 + 2 = 6.
                return 4 + (int)Math.Ceiling(Property.Data.DataType.NrBits / 8.0);                
            }
        }
        
        public byte[] GetData()
        {
            // BitConverter writes the id in the machine's byte order, which is little-endian on
            // common platforms.
            IEnumerable<byte> data = BitConverter.GetBytes(Id);
            // Numeric values go through the type's own encoder. Strings are first padded with
            // spaces to the type's fixed length: MaxLength for UTF-16LE, Length otherwise.
            // PadRight only lengthens, so text already at or over the limit is passed on
            // unchanged.
            if (Property.Data.DataType is NumericType)
            {
                var numType = Property.Data.DataType as NumericType;
                data = data.Concat(numType.GetBytes(Property.Data.Value));
            } else if(Property.Data.DataType is StringUTF16LEType)
            {
                var utf16Type = Property.Data.DataType as StringUTF16LEType;
                var paddedStr = (Property.Data.Value as string).PadRight(utf16Type.MaxLength);
                data = data.Concat(utf16Type.GetBytes(paddedStr));
            }else
            {
                // Any type that is neither numeric nor UTF-16LE is treated as a StringType.
                var strType = Property.Data.DataType as StringType;
                var paddedStr = (Property.Data.Value as string).PadRight(strType.Length);
                data = data.Concat(strType.GetBytes(paddedStr));
            }

            return data.ToArray();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Id: {0}\n", BitConverter.GetBytes(Id).ToHexString());
            // Non-numeric values are shown as the ASCII bytes of the text padded to the StringType
            // length, not through the type's own encoder.
            if (Property.Data.DataType is NumericType)
            {
                var numType = Property.Data.DataType as NumericType;
                sb.AppendFormat("Value: {0}\n", numType.GetBytes(Property.Data.Value).ToHexString());
            } else
            {
                var strType = Property.Data.DataType as StringType;
                var paddedStr = (Property.Data.Value as string).PadRight(strType.Length); 
                sb.AppendFormat("Value: {0}\n", System.Text.Encoding.ASCII.GetBytes(paddedStr).ToHexString());
            }

            return sb.ToString();
        }
        
    }
}
