/*
 * Generic fallback for proprietary fast-packet PGNs 130816–131071 and 126720. The base class
 * parses the proprietary header, and everything after it is kept raw in Data, which is serialized
 * after the header again. SetPgn lets one instance stand for any PGN in the range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns
{
	[ParameterGroup(typeof(DefaultN2kConditionalParameterGroupTypeResolver), 130816, 131071, new[] { 126720 })]
    public sealed class ProprietaryFastpacketGenericPg : ProprietaryPgBase, IMultiplePgnSupport {
	    // Null means no PGN has been set, and Pgn falls back to the base value.
	    private int? _pgn;

	    public override int Pgn { get { return _pgn ?? base.Pgn; } }
	    public override bool IsSingleFrame { get { return false; } }

	    public byte[] Data { get; set; }

	    public void SetPgn(int pgn)
	    {
		    _pgn = pgn;
	    }

	    protected override int Populate(byte[] data)
	    {
		    // base.Populate returns the offset where the header ends, and all bytes from there on
		    // become Data.
		    var dataIndex = base.Populate(data);
		    Data = new byte[data.Length - dataIndex];
		    Array.Copy(data, dataIndex, Data, 0, data.Length - dataIndex);

		    // Reports the whole input as consumed.
		    return data.Length;
	    }

	    protected override IEnumerable<byte> ToBytes()
	    {
		    // Data must be set before serializing, because Concat on a null sequence throws.
		    return base.ToBytes().Concat(Data);
	    }

	    public override string GetName() { return "Proprietary Generic Fastpacket"; }

		public override IKeyValueCollection GetKeyValues()
		{
			var fieldDescriptors = base.GetKeyValues();
			fieldDescriptors.Add("Data", StringFormatting.ByteArrayToHexString(Data, ","));
			return fieldDescriptors;
		}
    }
}
