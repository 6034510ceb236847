/*
 * Bootloading acknowledge, group function 2. After the base header it carries the acknowledged
 * group function, an acknowledge type and a counted list of (id, error code) byte pairs. Populate
 * and ToBytes use the same order, and on write the count byte is taken from Parameters.Count.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public class BootloadingAcknowledgeParameter
    {
        public byte Id { get; set; }
        
        public ErrorType ErrorCode { get; set; }
    }
    
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingAcknowledgePg : BootloadingPgBase
    {
        public byte GroupFunctionAck { get; set; }
        
        public AcknowledgeType AckType { get; set; }
        
        /// <summary>
        /// Each entry becomes two bytes on the wire, id first and then error code.
        /// </summary>
        public List<BootloadingAcknowledgeParameter> Parameters { get; private set; } = new List<BootloadingAcknowledgeParameter>();
        
        public BootloadingAcknowledgePg()
        {
            GroupFunction = 2;
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            GroupFunctionAck = data[count];
            AckType = (AcknowledgeType) data[count + 1];
            // n comes from the message, and each parameter uses two bytes. With n = 2 the pairs
            // occupy count+3 to count+6, and the method returns count+7, the offset just past the
            // last pair.
            var n = data[count + 2];
            var start = count+3;
            for (var i = 0; i < n; i++)
            {
                var para = new BootloadingAcknowledgeParameter()
                {
                    Id = data[start],
                    ErrorCode = (ErrorType)data[start+1]
                };
                // Parameters are appended to the existing list; a new instance starts with an
                // empty list.
                Parameters.Add(para);
                start += 2;
            }
            return start;
        }

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes()
                .Concat(new[] { GroupFunctionAck, (byte)AckType, (byte)Parameters.Count })
                .Concat(Parameters.SelectMany(p => new[] { p.Id, (byte)p.ErrorCode }));
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(GroupFunctionAck), $"{GroupFunctionAck}");
            result.Add(nameof(AckType), $"{AckType}");
            foreach (var para in Parameters)
            {
                result.Add(nameof(para.Id), $"{para.Id}");
                result.Add(nameof(para.ErrorCode), $"{para.ErrorCode}");
            }
            return result;
        }
        public override string GetName() { return "EvveTra Bootloading: Acknowledge"; }
    }
}
