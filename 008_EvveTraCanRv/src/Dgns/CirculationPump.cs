namespace EvveTra.Can.Rv.Dgns
{
    using EvveTra.Can.Messaging;
    using EvveTra.Can.Rv;

    /// <summary>
    ///  This Data Group defines control over circulation pumps.
    /// </summary>
    [ParameterGroup(0x1FE96)]
    public class CirculationPumpCommandDg : DataGroupBase
    {
        /// <summary>
        /// Gets or sets value defines the instance of the pump to be controlled.
        /// </summary>
        public byte Instance { get; set; }

        /// <summary>
        /// Gets or sets value defines the command of pump operation. The default setting is 00b.
        /// </summary>
        public CirculationPump.OutputMode OutputMode { get; set; }

    /// <summary>
        /// Gets DefaultPriority.
        /// </summary>
        public override Priority DefaultPriority => Priority.Sixth;
        /// <summary>
        /// Gets a value indicating whether IsSingleFrame.
        /// </summary>
        public override bool IsSingleFrame => true;

        /// <summary>
        ///  The Generate Byte[] method.
        /// </summary>
        /// <returns>
        ///  The <see cref="byte[]"/>.
        ///  </returns>
        public override byte[] GetData()
        {
            // Byte 0 is the instance and byte 1 carries the command in its four low bits; the
            // remaining six bytes are filled with 0xFF, giving a fixed 8-byte frame.
            return new byte[]
            {
                this.Instance,
                (byte)((byte)this.OutputMode & 0x0F),
                0xFF,
                0xFF,
                0xFF,
                0xFF,
                0xFF,
                0xFF,
            };
        }

    /// <summary>
        /// The populate.
        /// </summary>
        /// <param name="data"> The data. </param>
        protected override void Populate(byte[] data)
        {
            // Reads at least indexes 0 and 1, so a shorter payload throws
            // IndexOutOfRangeException.
            this.Instance = data[0];
            this.OutputMode = (CirculationPump.OutputMode)(data[1] & 0x0F);
        }

    /// <summary>
        /// The get key values.
        /// </summary>
        /// <returns>
        ///  The <see cref="IKeyValueCollection"/>.
        ///  </returns>
        public override IKeyValueCollection GetKeyValues()
            => new KeyValueCollection
            {
                { "Instance", $"{this.Instance}" },
                { "OutputMode", $"{this.OutputMode}" },
            };

    /// <summary>
        /// The get name.
        /// </summary>
        /// <returns>
        ///  The <see cref="string"/>.
        ///  </returns>
        public override string GetName()
        {
            // The display name only; the DGN comes from the ParameterGroup attribute, 0x1FE96 =
            // 130710.
            return "Pump Circulation Command";
        }
    }

    /// <summary>
    /// This Data Group defines the status of circulation pumps.
    /// </summary>
    [ParameterGroup(0x1FE97)]
    public class CirculationPumpStatusDg : DataGroupBase
    {
        /// <summary>
        /// Gets or sets value defines the instance of the pump. It must be unique for each pump connected.
        /// </summary>
        public byte Instance { get; set; }

        /// <summary>
        /// Gets or sets value defines the state of pump operation.
        /// </summary>
        public CirculationPump.OutputStatus OutputStatus { get; set; }

        /// <summary>
        /// Gets or sets value Defines the state of the overcurrent detection mechanism of the circulation pump.
        /// </summary>
        public CirculationPump.PumpOvercurrentStatus PumpOvercurrentStatus { get; set; }

        /// <summary>
        /// Gets or sets value Defines the state of the undercurrent detection mechanism of the circulation pump.
        /// </summary>
        public CirculationPump.PumpUndercurrentStatus PumpUndercurrentStatus { get; set; }

        /// <summary>
        /// Gets or sets value Defines the state of the temperature detection mechanism of the circulation pump.
        /// </summary>
        public CirculationPump.PumpTemperatureStatus PumpTemperatureStatus { get; set; }

    /// <summary>
        /// Gets DefaultPriority.
        /// </summary>
        public override Priority DefaultPriority => Priority.Sixth;
        /// <summary>
        /// Gets a value indicating whether IsSingleFrame.
        /// </summary>
        public override bool IsSingleFrame => true;

        /// <summary>
        ///  The Generate Byte[] method.
        /// </summary>
        /// <returns>
        ///  The <see cref="byte[]"/>.
        ///  </returns>
        public override byte[] GetData()
        {
            // Bytes 3 to 7 are 0xFF; byte 1 keeps only the low four bits of OutputStatus.
            return new byte[]
            {
                this.Instance,
                (byte)(0x0F & (byte)this.OutputStatus),
                (byte)(0xC0 | ((byte)this.PumpTemperatureStatus << 4) | ((byte)this.PumpUndercurrentStatus << 2) | ((byte)this.PumpOvercurrentStatus & 0x03)),
                0xFF,
                0xFF,
                0xFF,
                0xFF,
                0xFF,
            };
        }

    /// <summary>
        /// The populate.
        /// </summary>
        /// <param name="data"> The data. </param>
        protected override void Populate(byte[] data)
        {
            // Needs at least three bytes; a shorter payload throws IndexOutOfRangeException.
            this.Instance = data[0];
            this.OutputStatus = (CirculationPump.OutputStatus)(data[1] & 0x0F);
            this.PumpOvercurrentStatus = (CirculationPump.PumpOvercurrentStatus)(data[2] & 0x03);
            this.PumpUndercurrentStatus = (CirculationPump.PumpUndercurrentStatus)((data[2] & 0x0C) >> 2);
            // Bits 6-7 of byte 2 are not decoded, so the forced 0xC0 bits that GetData writes have
            // no effect on round trips.
            this.PumpTemperatureStatus = (CirculationPump.PumpTemperatureStatus)((data[2] & 0x30) >> 4);
        }

    /// <summary>
        /// The get key values.
        /// </summary>
        /// <returns>
        ///  The <see cref="IKeyValueCollection"/>.
        ///  </returns>
        public override IKeyValueCollection GetKeyValues()
            => new KeyValueCollection
            {
                { "Instance", $"{this.Instance}" },
                { "OutputStatus", $"{this.OutputStatus}" },
                { "PumpOvercurrentStatus", $"{this.PumpOvercurrentStatus}" },
                { "PumpUndercurrentStatus", $"{this.PumpUndercurrentStatus}" },
                { "PumpTemperatureStatus", $"{this.PumpTemperatureStatus}" },
            };

    /// <summary>
        /// The get name.
        /// </summary>
        /// <returns>
        ///  The <see cref="string"/>.
        ///  </returns>
        public override string GetName()
        {
            // The DGN for this group is 0x1FE97 = 130711, one above the command.
            return "Pump Circulation Status";
        }
    }
}
