using System.Linq;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    // Thanks to https://copperhilltech.com/blog/understanding-the-can-id-header-in-the-j1939-protocol/

    /*
    |----------------------------------------------------------------------------------------------------------------|
    |							        EXTENDED IDENTIFIER 
    |---------------------------------------------------------	
    | PRIORITY	     |EDP|DP|	PDU FORMAT 	| PDU SPECIFIC 	| SOURCE ADDRESS|
    | (3 BITS)	     |(1)|(1) |   (8 BITS)	|  (8 BITS)	    |   (8 BITS)    | 
    |                |   |  |	            |               |               |
    |                | R | DATA	           |               |               |
    |                |   | PAGE            |               |               |
    |----------------------------------------------------------------------------------------------------------------|
	
    29 bit identifier corresponding to the J1939 protocol. The Extended Data Page (EDP), Data Page (DP), PDU Format (PF), and PDU Specific (PS) 
    sections together make up the Parameter Group Number (PGN). 
    
    The PDU Specific portion of the identifier can be either a Destination Address (DA) or a Group Extension (GE) 
    depending on if the PDU Format in PDU1 or PDU2, respectively.
    */



    public class J1939Id : IIdentifier
    {


        /// <summary>
        /// Reads only the identifier bits; the frame's IsExtended flag is passed on but parsing
        /// always marks the result as extended.
        /// </summary>
        public static J1939Id FromCanFrame(CanFrame canFrame)
        {
            return FromCanId(canFrame.Id, canFrame.IsExtended);
        }

        /// <summary>
        /// isExtended is ignored here, since ParseCanIdentifier always sets IsExtended to true.
        /// </summary>
        public static J1939Id FromCanId(int id, bool isExtended)
        {
            var identifier = new J1939Id();
            identifier.ParseCanIdentifier(id);

            return identifier;
        }

        /// <summary>
        /// Set the priority and destination after SetPgn, because SetDestinationAddress depends on
        /// PF to choose PDU1 or PDU2; a PDU2 PGN with a da other than 0xFF throws.
        /// </summary>
        public static J1939Id FromPgn(int pgn, int sa, int da, Priority priority, bool isExtended = true)
        {
            var identifier= FromPgn(pgn, sa, isExtended);
            identifier.Priority = priority;
            identifier.SetDestinationAddress((byte)da);

            return identifier;
        } 

        /// <summary>
        /// The source address is stored as given and is not masked to 8 bits until ToCanIdentifier
        /// ORs it into the low byte.
        /// </summary>
        public static J1939Id FromPgn(int pgn, int sa, bool isExtended = true)
        {
            var identifier = new J1939Id {IsExtended = isExtended, SourceAddress = sa};
            identifier.SetPgn(pgn);

            return identifier;
        }

        public static J1939Id FromPgn(int pgn, bool isExtended = true)
        {
            return FromPgn(pgn, 0, isExtended);
        }


        public Priority Priority { get; set; } = Priority.Default;

        protected  J1939Id() { }




        #region Identifier members

        public bool IsExtended { get; private set; }

        public bool EDP { get; private set; }

        public bool DP { get; private set; }

        public byte PF { get; private set; }

        public byte PS { get; private set; }

        public int SourceAddress { get; set; }


        public int Pgn => CalculatePgn();

        public int DestinationAddress
        {
            // PDU2 messages are always global, so 0xFF is reported whatever PS holds.
            get => PduFormat != PduFormat.PDU1 ? 0xFF : PS;
            set
            {
                // Writes to a PDU2 identifier are ignored silently, because PS holds the group
                // extension there.
                if (PduFormat == PduFormat.PDU1)
                    PS = (byte) value;
            }
        }



        /// <summary>
        /// This combines PS shifted by 4 with the low nibble of PF; it is not the plain PS byte
        /// that CalculatePgn uses.
        /// </summary>
        public ushort GE
        {
            get => PduFormat == PduFormat.PDU2 ? (ushort) ((PS << 4) | (PF & 0x0F)) : (ushort) 0x00;
        }

        #endregion



        /// <summary>
        /// Gets PDU format from PF value.
        /// 
        /// PDU1 format has a PF [loosely] in the range from 0 to 239. 
        /// The PDU Specific (PS) field is used to place a destination address.
        /// 
        /// PDU2 has a PF in the range from 240 to 255. 
        /// The PS field becomes a Group Extension (GE), allowing additional groups.
        /// </summary>
        public PduFormat PduFormat => PF < 0xF0 ? PduFormat.PDU1 : PduFormat.PDU2;




        #region Function members

        public int ToCanIdentifier()
        {


            // Non-extended identifiers keep only priority and PF; PS, source address, EDP and DP
            // are dropped.
            if (!IsExtended)
                return ((int) Priority << 26) | (PF << 16);

            // Priority is in bits 26-28, PF in 16-23, PS in 8-15 and SA in 0-7; e.g. priority 6,
            // PF 0xEC, PS 0xFF, SA 0x00 gives 0x18ECFF00.
            var id = ((int) Priority << 26) | (PF << 16) | (PS << 8) | SourceAddress;

            if (EDP)
                id |= (0x01 << 25);

            if (DP)
                id |= (0x01 << 24);

            return id;
        }



        public void ParseCanIdentifier(int canIdentifier)
        {
           
            // Keep only the 29 identifier bits so flag bits above them cannot leak into the
            // fields.
            var idMask = canIdentifier & 0x1FFFFFFF;

            // The mask 0x1C000000 picks out the 3 priority bits.
            Priority = (Priority) (byte) ((idMask & 469762048L) >> 26);

            EDP = (idMask & 33554432) > 0;
            DP = (idMask & 16777216) > 0;
            PF = (byte) ((idMask & 16711680L) >> 16);
            PS = (byte) ((idMask & 65280L) >> 8);
            SourceAddress = (byte) (idMask & 255);

            IsExtended = true;
        }


        /// <summary>
        /// For PDU1 the PS byte is a destination and is left out of the PGN; e.g. PF 0xEC with PS
        /// 0x21 gives PGN 0xEC00.
        /// </summary>
        private int CalculatePgn()
        {
            
            var value = 0;

            if( EDP ) value |= (0x01 << 17);
            if( DP ) value |= (0x01 << 16);

            value |= (PF << 8);

            if (PduFormat == PduFormat.PDU2)
                value |= PS;

            return value;
        }

        public void SetDestinationAddress(byte da)
        {
            if (PduFormat == PduFormat.PDU1)
            {
                PS = da;
            }
            else if( da != J1939.GlobalAddress)
            {
                throw new InvalidIdentifierException(
                    Pgn, "PDU2 format cannot have a specific address");
            }
        }

        /// <summary>
        /// A PDU1 PGN clears PS, so a destination must be set afterwards; the low byte of a PDU1
        /// PGN is discarded.
        /// </summary>
        private void SetPgn(int pgn)
        {
            EDP = ((pgn & 0x20000) > 0);
            DP = ((pgn & 0x10000) > 0);
            PF = (byte) ((pgn & 0xFF00) >> 0x08);

            if (PduFormat == PduFormat.PDU2)
            {
                PS = (byte)(pgn & 0xFF);
            }
            else
            {
                PS = 0x00;
            }
        }
        #endregion



        public override string ToString()
        {
            return $"PGN:{Pgn}, Priority:{Priority}, EDP:{EDP}, DP:{DP}, PF:{PF}, PS:{PS}, SA:{SourceAddress}, PDUFormat:{PduFormat}, DA:{DestinationAddress}, GE:{GE}";
        }
    }

}
