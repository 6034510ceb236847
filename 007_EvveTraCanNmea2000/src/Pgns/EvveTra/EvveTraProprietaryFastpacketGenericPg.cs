/*
 * Holds an EvveTra proprietary message as raw bytes when its command has no dedicated class.
 * Populate records the 24-bit sub-PGN from bytes 4 to 6 and lets the base class read the header.
 * It keeps every byte from index 10 onward as Data, which ToBytes appends after the base bytes and
 * GetKeyValues shows as comma-separated hex. SetPgn overrides the reported PGN, because one class
 * serves every PGN listed in its attribute.
 */
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// EvveTra (proprietary) Fastpacket PGN 130816 to 131071
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 130816, 131071, 126720)]
    public class EvveTraProprietaryFastpacketGenericPg : EvveTraProprietaryFastpacketPgBase, IMultiplePgnSupport
    {
        /// <summary>
        /// Stays null until SetPgn is called; while null, Pgn falls back to the base value.
        /// </summary>
        private int? _pgn;
        public override int Pgn => _pgn ?? base.Pgn;

        public byte[] Data { get; set; }

        /// <summary>
        /// Sub-PGN read from bytes 4 to 6 and reported back as EvveTraPgn.
        /// </summary>
        public int ReceivedEvveTraPgn { get; set; }

        public override int EvveTraPgn => ReceivedEvveTraPgn;

        public void SetPgn(int pgn)
        {
            _pgn = pgn;
        }

        protected override int Populate(byte[] data)
        {
            ReceivedEvveTraPgn = data[6] << 16 | data[5] << 8 | data[4];
            // A payload shorter than 10 bytes gives a negative array length here and fails before
            // the base class reads anything.
            Data = new byte[data.Length - 10];

            base.Populate(data);

            // For example, a 14-byte payload leaves Data holding the 4 bytes at indexes 10 to 13,
            // the first of them being the command byte the resolver switched on.
            Array.Copy(data,10,Data,0,data.Length-10);

            // Reports the whole payload as consumed.
            return data.Length;
        }
        
        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes().Concat(Data);
        }

        public override string GetName()
        {
            return "EvveTra Proprietary Fastpacket Generic";
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var basekvs = base.GetKeyValues();
            basekvs.Add(nameof(Data), StringFormatting.ByteArrayToHexString(Data, ","));
            return basekvs;
        }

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
