/*
 * Maps seven suspension air-pressure readings, one byte each, onto a single eight-byte frame sent
 * at priority three. GetData writes them in property order into bytes 0 to 6, and Populate reads
 * them back from the same positions. Values pass through unscaled, so any unit conversion is left
 * to the caller.
 */
using EvveTra.Can.Messaging;
using EvveTra.Can.J1939;

namespace EvveTra.Can.Rv.Dgns
{
    [ParameterGroup(130769)]
    public class SuspensionAirPressureStatusDg : DataGroupBase
    {
        public byte SuspensionSystemSupplyPressure { get; set; }

        public byte SteerAxleLeftAirSpring { get; set; }

        public byte SteerAxleRightAirSpring { get; set; }

        public byte DriveAxleLeftAirSpring { get; set; }

        public byte DriveAxleRightAirSpring { get; set; }

        public byte TagAxleLeftAirSpring { get; set; }

        public byte TagAxleRightAirSpring { get; set; }

        public override Priority DefaultPriority
        {
            get { return Priority.Three; }
        }

        public override bool IsSingleFrame
        {
            get { return true; }
        }

        public override byte[] GetData()
        {
            // The byte order here must match the indices in Populate. The eighth byte is filled
            // with 0x00 to complete the eight-byte frame and carries no property.
            var data = new byte[]
            {
                SuspensionSystemSupplyPressure,
                SteerAxleLeftAirSpring,
                SteerAxleRightAirSpring,
                DriveAxleLeftAirSpring,
                DriveAxleRightAirSpring,
                TagAxleLeftAirSpring,
                TagAxleRightAirSpring,
                0x00
            };

            return data;
        }

        protected override void Populate(byte[] data)
        {
            // Only bytes 0 to 6 are read, so the eighth byte is ignored on receipt, and a payload
            // shorter than seven bytes throws when indexed.
            SuspensionSystemSupplyPressure = data[0];
            SteerAxleLeftAirSpring = data[1];
            SteerAxleRightAirSpring = data[2];
            DriveAxleLeftAirSpring = data[3];
            DriveAxleRightAirSpring = data[4];
            TagAxleLeftAirSpring = data[5];
            TagAxleRightAirSpring = data[6];
        }

        public override IKeyValueCollection GetKeyValues()
        {
            // Each value is shown as its raw decimal byte, so 0xFF reads as 255.
            return new KeyValueCollection
            {
                { "SuspensionSystemSupplyPressure", $"{ SuspensionSystemSupplyPressure }" },
                { "SteerAxleLeftAirSpring", $"{ SteerAxleLeftAirSpring }" },
                { "SteerAxleRightAirSpring", $"{ SteerAxleRightAirSpring }" },
                { "DriveAxleLeftAirSpring", $"{ DriveAxleLeftAirSpring }" },
                { "DriveAxleRightAirSpring", $"{ DriveAxleRightAirSpring }" },
                { "TagAxleLeftAirSpring", $"{ TagAxleLeftAirSpring }" },
                { "TagAxleRightAirSpring", $"{ TagAxleRightAirSpring }" }
            };
        }

        public override string GetName()
        {
            return "Suspension Air Pressure Status";
        }
    }
}
