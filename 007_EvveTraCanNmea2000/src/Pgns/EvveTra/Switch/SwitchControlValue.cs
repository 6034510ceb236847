/*
 * Encodes and decodes a switch control record whose length depends on the switch type. Every
 * record starts with five bytes: size, little-endian update identifier, type and pulse flags. A
 * dimmer byte and three bit sets for toggling, setting and resetting states 1 to 6 may follow.
 * GetData picks StructSize from SwitchType before writing. Populate takes StructSize from the
 * first received byte and decodes only the bytes that size covers. The size alone decides which
 * properties are serialized or read.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Switch
{
    public class SwitchControlValue
    {
        /// <summary>
        /// With this default, GetData produces a five-byte record.
        /// </summary>
        public SwitchType SwitchType { get; set; } = SwitchType.Momentary;

        public ushort ControlUpdateIdentifier { get; set; }

        /// <summary>
        /// Overwritten by GetData for the listed switch types and by Populate from byte 0; for any
        /// other type GetData keeps the value last set.
        /// </summary>
        public byte StructSize { get; set; }

        // Momentary
        public bool PulseOnPosition5 { get; set; }

        public bool PulseOnPosition4 { get; set; }

        public bool PulseOnPosition3 { get; set; }

        public bool PulseOnPosition2 { get; set; }

        public bool PulseOnPosition1 { get; set; }

        public bool PulseOnPosition0 { get; set; }  
        
        // Dimmer
        public byte DimmerValue { get; set; }

        // Multistate
        public bool ToggleState6 { get; set; }

        public bool ToggleState5 { get; set; }

        public bool ToggleState4 { get; set; }

        public bool ToggleState3 { get; set; }

        public bool ToggleState2 { get; set; }

        public bool ToggleState1 { get; set; }

        public bool SetState6 { get; set; }

        public bool SetState5 { get; set; }

        public bool SetState4 { get; set; }

        public bool SetState3 { get; set; }

        public bool SetState2 { get; set; }

        public bool SetState1 { get; set; }

        public bool ResetState6 { get; set; }

        public bool ResetState5 { get; set; }

        public bool ResetState4 { get; set; }

        public bool ResetState3 { get; set; }

        public bool ResetState2 { get; set; }

        public bool ResetState1 { get; set; }

        public byte[] GetData()
        {
            // Pulse and Momentary need only the header, Dimmer adds byte 5, and Rotary and
            // Multistate use all nine bytes; other types fall through with StructSize unchanged.
            switch (SwitchType)
            {
                case (SwitchType.Pulse):
                case (SwitchType.Momentary):
                    StructSize = 5;
                    break;
                case (SwitchType.RotarySwitch):
                case (SwitchType.MultistateSwitch):
                    StructSize = 9;
                    break;
                case (SwitchType.DimmerValue):
                    StructSize = 6;
                    break;
                default:
                    break;
            }

            var messageBytes = new byte[StructSize];

            messageBytes[0] = StructSize;
            messageBytes[1] = (byte) ControlUpdateIdentifier;
            messageBytes[2] = (byte) (ControlUpdateIdentifier >> 8);
            messageBytes[3] = (byte) SwitchType;
            // Positions 0 to 5 occupy bits 0 to 5; with positions 0 and 2 set the byte is 0b101 =
            // 5, so a Momentary record is [5, id low, id high, type, 5].
            messageBytes[4] = (byte) (
                ((PulseOnPosition5 ? 1 : 0) << 5) |
                ((PulseOnPosition4 ? 1 : 0) << 4) |
                ((PulseOnPosition3 ? 1 : 0) << 3) |
                ((PulseOnPosition2 ? 1 : 0) << 2) |
                ((PulseOnPosition1 ? 1 : 0) << 1) |
                ((PulseOnPosition0 ? 1 : 0) << 0)
            );

            // These size checks let one method serve every layout: a size of 5 ends after the
            // pulse byte and a size of 6 after the dimmer byte.
            if (StructSize < 6)
            {
                return messageBytes;
            }
            messageBytes[5] = DimmerValue;
            if (StructSize < 7)
            {
                return messageBytes;
            }
            // States 1 to 6 map to bits 0 to 5 in each of the toggle, set and reset bytes; bits 6
            // and 7 stay zero.
            messageBytes[6] = (byte) ( 
                ((ToggleState6 ? 1 : 0) << 5) |
                ((ToggleState5 ? 1 : 0) << 4) |
                ((ToggleState4 ? 1 : 0) << 3) |
                ((ToggleState3 ? 1 : 0) << 2) |
                ((ToggleState2 ? 1 : 0) << 1) |
                ((ToggleState1 ? 1 : 0) << 0)
            );
            messageBytes[7] = (byte) ( 
                ((SetState6 ? 1 : 0) << 5) |
                ((SetState5 ? 1 : 0) << 4) |
                ((SetState4 ? 1 : 0) << 3) |
                ((SetState3 ? 1 : 0) << 2) |
                ((SetState2 ? 1 : 0) << 1) |
                ((SetState1 ? 1 : 0) << 0)
            );
            messageBytes[8] = (byte) ( 
                ((ResetState6 ? 1 : 0) << 5) |
                ((ResetState5 ? 1 : 0) << 4) |
                ((ResetState4 ? 1 : 0) << 3) |
                ((ResetState3 ? 1 : 0) << 2) |
                ((ResetState2 ? 1 : 0) << 1) |
                ((ResetState1 ? 1 : 0) << 0)
            );

            return messageBytes;
        }

        public void Populate(byte[] data)
        {
            // The size is taken from the data without comparing it to the array length, so it
            // alone decides how many bytes are read below.
            StructSize = data[0];
            ControlUpdateIdentifier = (ushort)((data[2] << 8) |
                (data[1]));
            // Set from the received byte, so a later GetData recomputes StructSize from this type.
            SwitchType = (SwitchType)data[3];

            PulseOnPosition0 = (data[4] & 0x01) > 0;
            PulseOnPosition1 = (data[4] & 0x02) > 0;
            PulseOnPosition2 = (data[4] & 0x04) > 0;
            PulseOnPosition3 = (data[4] & 0x08) > 0;
            PulseOnPosition4 = (data[4] & 0x10) > 0;
            PulseOnPosition5 = (data[4] & 0x20) > 0;

            // Each threshold stops at the declared size, so a seven-byte record fills the dimmer
            // and toggle states but not set or reset. Properties beyond the size keep their
            // previous values.
            if (StructSize < 6)
            {
                return;
            }
            DimmerValue = data[5];
            if (StructSize < 7)
            {
                return;
            }
            ToggleState1 = (data[6] & 0x01) > 0;
            ToggleState2 = (data[6] & 0x02) > 0;
            ToggleState3 = (data[6] & 0x04) > 0;
            ToggleState4 = (data[6] & 0x08) > 0;
            ToggleState5 = (data[6] & 0x10) > 0;
            ToggleState6 = (data[6] & 0x20) > 0;
            if (StructSize < 8)
            {
                return;
            }
            SetState1 = (data[7] & 0x01) > 0;
            SetState2 = (data[7] & 0x02) > 0;
            SetState3 = (data[7] & 0x04) > 0;
            SetState4 = (data[7] & 0x08) > 0;
            SetState5 = (data[7] & 0x10) > 0;
            SetState6 = (data[7] & 0x20) > 0;
            if (StructSize < 9)
            {
                return;
            }
            ResetState1 = (data[8] & 0x01) > 0;
            ResetState2 = (data[8] & 0x02) > 0;
            ResetState3 = (data[8] & 0x04) > 0;
            ResetState4 = (data[8] & 0x08) > 0;
            ResetState5 = (data[8] & 0x10) > 0;
            ResetState6 = (data[8] & 0x20) > 0;
        }

        /// <summary>
        /// Lists every property whatever StructSize is, so fields absent from a short record still
        /// appear with their current values.
        /// </summary>
        public IKeyValueCollection GetSubKeyValues()
        {
            return new KeyValueCollection
            {
                {nameof(StructSize), $"{StructSize}"},
                {nameof(ControlUpdateIdentifier), $"{ControlUpdateIdentifier}"},
                {nameof(SwitchType), $"{SwitchType}"},
                {nameof(PulseOnPosition0), $"{PulseOnPosition0}"},
                {nameof(PulseOnPosition1), $"{PulseOnPosition1}"},
                {nameof(PulseOnPosition2), $"{PulseOnPosition2}"},
                {nameof(PulseOnPosition3), $"{PulseOnPosition3}"},
                {nameof(PulseOnPosition4), $"{PulseOnPosition4}"},
                {nameof(PulseOnPosition5), $"{PulseOnPosition5}"},
                {nameof(DimmerValue), $"{DimmerValue}"},
                {nameof(ToggleState1), $"{ToggleState1}"},
                {nameof(ToggleState2), $"{ToggleState2}"},
                {nameof(ToggleState3), $"{ToggleState3}"},
                {nameof(ToggleState4), $"{ToggleState4}"},
                {nameof(ToggleState5), $"{ToggleState5}"},
                {nameof(ToggleState6), $"{ToggleState6}"},
                {nameof(SetState1), $"{SetState1}"},
                {nameof(SetState2), $"{SetState2}"},
                {nameof(SetState3), $"{SetState3}"},
                {nameof(SetState4), $"{SetState4}"},
                {nameof(SetState5), $"{SetState5}"},
                {nameof(SetState6), $"{SetState6}"},
                {nameof(ResetState1), $"{ResetState1}"},
                {nameof(ResetState2), $"{ResetState2}"},
                {nameof(ResetState3), $"{ResetState3}"},
                {nameof(ResetState4), $"{ResetState4}"},
                {nameof(ResetState5), $"{ResetState5}"},
                {nameof(ResetState6), $"{ResetState6}"}
            };
        }
    }
}
