/*
 * Carries a group-function code followed by a list of PGNs. GetData writes the code as one byte
 * and then each PGN as three little-endian bytes, and SetData reads the same layout back. The
 * field accessors number fields from 1: field 1 is the code, and fields 2 to count+1 are the PGNs
 * in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.PgnList;

namespace EvveTra.Can.Nmea2000.Pgns {
    [ParameterGroup(ParameterGroupNumber.PgnListGroupFunction)]
    public class PgnListGroupFunctionPg : J1939ParameterGroupBase {
	    public GroupFunctionCode FunctionCode { get; set; }

        public IEnumerable<int> Pgns { get { return _pgns; } }

	    public override bool IsSingleFrame { get { return false; } }
	    public override Priority DefaultPriority { get { return Priority.DefaultProprietary; } }

	    /// <summary>
	    /// Backs Pgns; AddPgn, AddPgnRange and SetData only append, so SetData on a reused instance
	    /// adds to the PGNs already held.
	    /// </summary>
	    private readonly List<int> _pgns = new List<int>();

        public void AddPgn(int pgn)
        {
            _pgns.Add(pgn);
        }

        public void AddPgnRange(IEnumerable<int> pgns)
        {
            _pgns.AddRange(pgns);
        }

	    public override byte[] GetData()
	    {
		    var data = new List<byte> {(byte) FunctionCode};
		    foreach (var pgn in Pgns)
		    {
			    // Each PGN takes 24 bits, least significant byte first. For example, 126996 =
			    // 0x01F014 is written as 0x14, 0xF0, 0x01; bits above 24 are dropped.
			    data.Add((byte) (pgn & 0xFF));
			    data.Add((byte) ((pgn >> 8) & 0xFF));
			    data.Add((byte) ((pgn >> 16) & 0xFF));
		    }

		    return data.ToArray();
	    }

	    public override void SetData(byte[] data)
	    {
		    FunctionCode = (GroupFunctionCode) data[0];
		    // Steps three bytes at a time from index 1, so the length minus one must be a multiple
		    // of three, or data[i+2] runs past the end and throws.
		    for (var i = 1; i < data.Length; i=i+3)
		    {
			    var pgn = (data[i+2] << 16) | (data[i+1] << 8) | (data[i]);
				AddPgn(pgn);
		    }
	    }

	    public override IKeyValueCollection GetKeyValues()
	    {
		    return new KeyValueCollection
		    {
			    {nameof(FunctionCode), $"{FunctionCode}"},
			    {nameof(Pgns), $"{string.Join(",",Pgns.Select(p => p.ToString()))}"}
		    };
	    }

	    public override string GetName()
	    {
		    return "Pgn List Group Function";
	    }

	    public override int GetFieldSize(int fieldNumber)
	    {
		    if (fieldNumber == 1) return 8;
		    if (fieldNumber >= 2 && fieldNumber <= Pgns.Count() + 1) return 24;
			throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
	    }

	    public override object GetFieldValue(int fieldNumber)
	    {
			if (fieldNumber == 1) return FunctionCode;
			// Field 2 maps to list index 0, hence the offset of 2.
			if (fieldNumber >= 2 && fieldNumber <= Pgns.Count() + 1) return Pgns.ElementAt(fieldNumber - 2);
			throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
		}
    }
}
