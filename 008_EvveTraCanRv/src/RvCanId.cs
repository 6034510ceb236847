namespace EvveTra.Can.Rv
{
    using EvveTra.Can.Messaging;

    /// <summary>
    /// The rv can id
    /// </summary>
    public class RvCanId : IIdentifier
    {
        public static RvCanId FromCanFrame(CanFrame canFrame) => FromCanId(canFrame.Id, canFrame.IsExtended);
        public static RvCanId FromCanId(int canId, bool isExtended)
        {
            // ParseCanIdentifier forces IsExtended to true, so the flag is set only after parsing
            // to keep the caller's value.
            var id = new RvCanId();
            id.ParseCanIdentifier(canId);
            id.IsExtended = isExtended;
            return id;
        }
        public static RvCanId FromDgn(int dgn, int sa, bool isExtended = true)
        {
            var id = new RvCanId { IsExtended = isExtended, SourceAddress = sa };
            id.SetDgn(dgn);
            return id;
        }
        public static RvCanId FromDgnHigh(ushort dgnHigh, int sa, int da, bool isExtended = true)
        {
            var id = new RvCanId { DgnHigh = dgnHigh, IsExtended = isExtended, SourceAddress = sa };
            id.SetDestinationAddress((byte)da);
            return id;
        }
        public static RvCanId FromDgn(int pgn, bool isExtended = true) => FromDgn(pgn, 0, isExtended);

        /// <summary>
        /// The attempted use of a reserved bit. Bits indicated as Reserved should be 0.
        /// </summary>
        public bool Reserved { get; } = true;

        private RvCanId()
        {
        }

        /// <summary>
        /// When DgnLow holds an address it is dropped from the DGN. For example, DgnHigh 0xEA with
        /// DgnLow 0x21 gives 0xEA00 = 59904.
        /// </summary>
        public int Pgn => (DgnHigh << 8) | (DgnLowIsAddress ? 0 : DgnLow);

        public bool IsExtended { get; private set; }

        public Priority Priority { get; set; }

        /// <summary>
        /// The first word is bits 16 to 25 and the second word is bits 8 to 15. Shifted 8 bits to the right if NMEA2000.
        /// High word of DataGroupNumber. This is together with DataGroupNumberLow the whole Data Group Number.
        /// </summary>
        public ushort DgnHigh { get; private set; }

        /// <summary>
        /// Low word. This is together with DataGroupNumberHigh the whole Data Group Number (DGN)
        /// </summary>
        public byte DgnLow { get; private set; }

        /// <summary>
        /// DataGroupNumberHigh is larger than 254 this is a address global addressable only Data Group (and therefore, the DataGroupNumberLow byte contains no valid address).
        /// </summary>
        public bool DgnLowIsAddress => (DgnHigh <= 383 && DgnHigh > 255) || DgnHigh < 240;

        public int SourceAddress { get; set; }

        /// <summary>
        /// When DgnLow is not an address, reading returns 255 and setting is silently ignored;
        /// SetDestinationAddress throws instead.
        /// </summary>
        public int DestinationAddress { get => DgnLowIsAddress ? DgnLow : 255; set => DgnLow = DgnLowIsAddress ? (byte)value : DgnLow; }

        public int ToCanIdentifier()
        {
            if (IsExtended)
            {
                // The layout is priority in bits 26-28, bit 25 always set, nine bits of DgnHigh in
                // bits 16-24, DgnLow in bits 8-15 and SA in bits 0-7. SourceAddress is not masked,
                // so values above 255 spill into DgnLow.
                var identifier = ((int)Priority << 26) | (1 << 25) | ((DgnHigh & 0x1FF) << 16) | (DgnLow << 8) | (SourceAddress);
                return identifier;
            }
            else
            {
                // A non-extended identifier keeps only the priority and DgnHigh fields; DgnLow and
                // the source address are dropped.
                var identifier = ((int)Priority << 26) | ((DgnHigh & 0x1FF) << 16);
                return identifier;
            }
        }

    public void ParseCanIdentifier(int canId)
        {
            // Bits above 28 are cleared first so flag bits above the 29-bit range do not leak into
            // the priority field.
            var id = canId & 0x1FFFFFFF;
            Priority = (Priority)(byte)((id & 0x1C000000) >> 26);
            DgnHigh = (ushort)((id & 0x01FF0000) >> 16);
            DgnLow = (byte)((id & 0x0000FF00) >> 8);
            SourceAddress = (byte)((id & 0x000000FF));
            IsExtended = true;
        }

        public void SetDestinationAddress(byte da)
        {
            if (DgnLowIsAddress)
            {
                DgnLow = da;
            }
            else
            {
                if (da != 255)
                {
                    throw new InvalidIdentifierException(DgnHigh, $"This is a global addressable only Data Group, address {da} are not applicable");
                }
            }
        }

        private void SetDgn(int pgn)
        {
            // Bits 8 to 16 become DgnHigh and the low byte becomes DgnLow. For example 0x1FE96
            // gives DgnHigh 0x1FE and DgnLow 0x96.
            DgnHigh = (ushort)((pgn >> 0x8) & 0x1FF);
            DgnLow = (byte)(pgn & 0xFF);
        }

        public override string ToString() => $"DGN:{Pgn}, Priority:{Priority}, SA:{SourceAddress}, DGNHigh:{DgnHigh}, DGNLow:{DgnLow}";
    }
}
