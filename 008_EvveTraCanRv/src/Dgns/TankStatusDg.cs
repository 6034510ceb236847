/*
 * Encodes one tank's level report into a single eight-byte frame at priority six and decodes it
 * back. The instance, relative level and resolution take one byte each, while AbsoluteLevel and
 * TankSize take two bytes each in little-endian order. GetData and Populate use the same byte
 * positions.
 */
using System;
using EvveTra.Can.Messaging;
using EvveTra.Can.J1939;

namespace EvveTra.Can.Rv.Dgns
{
    [ParameterGroup(130999)]
    public class TankStatusDg : DataGroupBase
    {
        public TankStatus.Instance Instance { get; set; }

        /// <summary>
        /// Liquid Level Percent
        /// </summary>
        public byte RelativeLevel { get; set; }

        public byte Resolution { get; set; }

        public UInt16 AbsoluteLevel { get; set; }

        public UInt16 TankSize { get; set; }

        public override Priority DefaultPriority
        {
            get { return Priority.Six; }
        }

        public override bool IsSingleFrame
        {
            get { return true; }
        }

        public override byte[] GetData()
        {
            // The low byte goes first, so an AbsoluteLevel of 300 (0x012C) is written as 0x2C then
            // 0x01. The last byte is 0xFF padding.
            var data = new byte[]
            {
                (byte)Instance,
                RelativeLevel,
                Resolution,
                (byte)(0xFF & AbsoluteLevel),
                (byte)(0xFF & (AbsoluteLevel >> 8)),
                (byte)(0xFF & TankSize),
                (byte)(0xFF & (TankSize >> 8)),
                0xFF
            };

            return data;
        }

        protected override void Populate(byte[] data)
        {
            Instance = (TankStatus.Instance)data[0];
            RelativeLevel = data[1];
            Resolution = data[2];
            // Each 16-bit value is rebuilt from the high byte at the even index, shifted left by
            // 8, OR'd with the low byte just before it. Byte 7 is not read.
            AbsoluteLevel = (UInt16)((data[4] << 8) | data[3]);
            TankSize = (UInt16)((data[6] << 8) | data[5]);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                { "Instance", $"{ Instance }" },
                { "RelativeLevel", $"{ RelativeLevel }" },
                { "Resolution", $"{ Resolution }" },
                { "AbsoluteLevel", $"{ AbsoluteLevel }" },
                { "TankSize", $"{ TankSize }" }
            };
        }

        public override string GetName()
        {
            return "Tank Status";
        }
    }
}
