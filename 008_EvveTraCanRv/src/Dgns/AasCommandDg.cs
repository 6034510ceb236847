namespace EvveTra.Can.Rv.Dgns
{
    using EvveTra.Can.Messaging;

    /// <summary>
    /// 0x1FFF1 = 131057, listed in the factory as Air Suspension Command.
    /// </summary>
    [ParameterGroup(0x1FFF1)]
    public class AasCommandDg : DataGroupBase
    {
        /// <summary> Gets or sets the AAS operating mode. </summary>
        public AasCommand.AasOperationMode AASOperatingMode { get; set; }

        /// <summary> Gets or sets the AAS mode. </summary>
        public AasCommand.AasMode AASMode { get; set; }

        /// <summary> Gets or sets the write preset bit. </summary>
        public byte RalleLioSpecial_Bit8 { get; set; }

        /// <summary> Gets or sets the left front sensor mode. </summary>
        public byte LeftFrontSensorMode { get; set; }

        /// <summary> Gets or sets the right front sensor mode. </summary>
        public byte RightFrontSensorMode { get; set; }

        /// <summary> Gets or sets the right rear sensor mode. </summary>
        public byte RightRearSensorMode { get; set; }

        /// <summary> Gets or sets the left rear sensor mode. </summary>
        public byte LeftRearSensorMode { get; set; }

        /// <summary> Gets or sets the tag axle position. </summary>
        public byte TagAxlePosition { get; set; }

        /// <summary>
        /// Third priority, higher than the sixth used by the pump groups.
        /// </summary>
        public override Priority DefaultPriority => Priority.Third;

        public override bool IsSingleFrame => true;

        /// <summary>
        /// Byte 0 packs the operating mode in bits 0-1, the mode in bits 2-5 and the flag in bit 7;
        /// bit 6 is left clear. For example flag 1, mode 3, operating mode 2 gives 0x80 | 0x0C |
        /// 0x02 = 0x8E. AASMode and the flag are not masked, so large values overflow into other
        /// bits. Bytes 6 and 7 are sent as 0, not 0xFF.
        /// </summary>
        public override byte[] GetData() =>
        new byte[] { (byte)((this.RalleLioSpecial_Bit8 << 7) | (byte)this.AASMode << 2 | ((byte)this.AASOperatingMode & 0x03)), this.LeftFrontSensorMode, this.RightFrontSensorMode, this.RightRearSensorMode, this.LeftRearSensorMode, this.TagAxlePosition, 0, 0 };

        protected override void Populate(byte[] data)
        {
            // Needs at least six bytes; bytes 6 and 7 are ignored.
            this.AASOperatingMode = (AasCommand.AasOperationMode)(data[0] & 0x03);
            this.AASMode = (AasCommand.AasMode)((data[0] >> 2) & 0x0F);
            this.RalleLioSpecial_Bit8 = (byte)(data[0] >> 7);
            this.LeftFrontSensorMode = data[1];
            this.RightFrontSensorMode = data[2];
            this.RightRearSensorMode = data[3];
            this.LeftRearSensorMode = data[4];
            this.TagAxlePosition = data[5];
        }

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
    {
      { "AASOperatingMode", $"{this.AASOperatingMode}" },
      { "AASMode", $"{this.AASMode}" },
      { "RalleLio Write Preset Bit", $"{this.RalleLioSpecial_Bit8}" },
      { "LeftFrontSensorMode", $"{this.LeftFrontSensorMode}" },
      { "RightFrontSensorMode", $"{this.RightFrontSensorMode}" },
      { "RightRearSensorMode", $"{this.RightRearSensorMode}" },
      { "LeftRearSensorMode", $"{this.LeftRearSensorMode}" },
      { "TagAxlePosition", $"{this.TagAxlePosition}" },
    };

        public override string GetName() => "AAS Control Command";
    }
}
