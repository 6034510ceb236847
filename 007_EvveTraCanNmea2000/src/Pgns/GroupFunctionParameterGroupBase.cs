/*
 * Shared base for the 126208 group function variants. Each subclass names its GroupFunctionCode,
 * which its GetData writes as byte 0. Subclasses inherit IsSingleFrame false, OtherControlMessage
 * priority, and field accessors that throw NotImplementedException.
 */
using System;

using EvveTra.Can.J1939;
using EvveTra.Can.Nmea2000.Pgns.ComplexRequest;


namespace EvveTra.Can.Nmea2000.Pgns
{
    public abstract class GroupFunctionParameterGroupBase : J1939ParameterGroupBase
    {
        public abstract GroupFunctionCode GroupFunctionCode { get; }

        public override bool IsSingleFrame { get; }

        public override Messaging.Priority DefaultPriority => Messaging.Priority.OtherControlMessage;

        public override int GetFieldSize(int fieldNumber)
        {
            throw new NotImplementedException();
        }

        public override object GetFieldValue(int fieldNumber)
        {
            throw new NotImplementedException();
        }

        public override bool SetFieldValue(int fieldNumber, byte[] value)
        {
            throw new NotImplementedException();
        }
    }
}
