/*
 * Shared base for the connection management messages, which all report PGN 60416, single-frame
 * transmission and lowest default priority. Unless a subtype overrides them, the numbered-field
 * accessors throw NotImplementedException, so subtypes are read and written through GetData and
 * SetData.
 */
using EvveTra.Can.J1939.Pgns.ConnectionManagement;
using EvveTra.Can.Messaging;
using System;

namespace EvveTra.Can.J1939.Pgns
{
    public abstract class ConnectionManagementSubParameterGroupBase : J1939ParameterGroupBase
    {
        public override int Pgn => 60416;

        public override bool IsSingleFrame => true;

        public override Priority DefaultPriority => Priority.Lowest;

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
