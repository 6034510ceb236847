using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.Dorleren
{
    /// <summary>
    /// Base for the manufacturer's proprietary groups. Each one carries a fixed instruction header
    /// after the proprietary header, so subclasses read their own fields from the offset this base
    /// returns.
    /// </summary>
    public abstract class DorlerenProprietaryPgBase : ProprietaryPgBase
    {
        public virtual ushort InstructionId { get; set; } = default(ushort);
        public byte DorlerenSourcePort { get; set; } = default(byte);
        public byte DorlerenDestinationPort { get; set; } = 0xFF;
        public const int HeaderDataSize = 6;
        protected override int Populate(byte[] data)
        {
            int count = base.Populate(data);
            // The instruction id is little-endian, low byte first. For example, bytes 0x89,0x0A
            // give 0x0A89 = 2697.
            InstructionId = (ushort)((data[count+1]<<8) + data[count]);
            DorlerenSourcePort = data[count+2];
            // The destination port defaults to 0xFF when no frame has been read.
            DorlerenDestinationPort = data[count+3];
            count += 4;
            return count;
        }
        protected override IEnumerable<byte> ToBytes()
        {
            // This must mirror Populate byte for byte: id low, id high, source port, destination
            // port.
            return base.ToBytes().Concat(new[] { (byte)InstructionId, (byte)(InstructionId>>8)
            , DorlerenSourcePort, DorlerenDestinationPort });
        }
        public override IKeyValueCollection GetKeyValues() 
        {
            var result = base.GetKeyValues();
            result.Add("InstructionId", $"{InstructionId}");
            result.Add("DorlerenSourcePort", $"{DorlerenSourcePort}");
            result.Add("DorlerenDestinationPort", $"{DorlerenDestinationPort}");
            return result;
        }

        /// <summary>
        /// These field accessors are not supported for these groups. Any call throws.
        /// </summary>
        public override int GetFieldSize(int fieldNumber) {
           // This parameter group is sent as a data parameter group (single frame) and this method gets call, throw an exception. 
           throw new NotImplementedException();
        }

        public override object GetFieldValue(int fieldNumber) {
         // This parameter group is sent as a data parameter group (single frame) and this method gets call, throw an exception. 
            throw new NotImplementedException();
        }

        public override bool SetFieldValue(int fieldNumber, byte[] value) {
         // This parameter group is sent as a data parameter group (single frame) and this method gets call, throw an exception. 
            throw new NotImplementedException();
        }
    }
}
