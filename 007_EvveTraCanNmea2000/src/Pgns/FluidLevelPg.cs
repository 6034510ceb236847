/*
 * Converts the fluid level parameter group between properties and an eight-byte payload, and also
 * exposes it field by field. Level and capacity are kept as private raw counts, shared by the
 * scaled properties, GetData/SetData and the field-number methods. Field numbers 1 to 5 run
 * instance, type, level, capacity and reserved. The message is always addressed to 0xFF.
 */
using System;
using System.Collections.Generic;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.FluidLevel;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.FluidLevel)]
    public class FluidLevelPg : J1939ParameterGroupBase
    {
        /// <summary>
        /// Level in units of 0.004 percent, signed 16-bit; 50 % is stored as 12500.
        /// </summary>
        private short _fluidLevel;
        /// <summary>
        /// Capacity in units of 0.0001 cubic metre; 1.5 m³ is stored as 15000.
        /// </summary>
        private uint _tankCapacity;

        public byte FluidInstance { get; set; }

        public FluidType FluidType { get; set; }

        public Double FluidLevel
        {
            get { return _fluidLevel * 0.004; }
            set { _fluidLevel = (short)(value / 0.004); }
        }


        public Double TankCapacity
        {
            get { return _tankCapacity * 0.0001; }
            set { _tankCapacity = (uint) (value / 0.0001); }
        }

        public byte NMEAReserved { get; set; } = 0xff;

        /// <summary>
        /// The getter always returns 0xFF, the J1939 global address, and the setter discards any
        /// value, so this group always goes out as a broadcast.
        /// </summary>
        public override Int32 DestinationAddress
        {
            get { return 0xff; }
            set { }
        }

        public override Boolean IsSingleFrame => true;

        public override Priority DefaultPriority => Priority.Priority6;

        /// <summary>
        /// Byte 0 puts FluidType in the high nibble and FluidInstance in the low nibble.
        /// FluidInstance is not masked, so it must stay within 0–15 or it spills into the type
        /// bits. A level of 12500 (0x30D4) goes out as 0xD4, 0x30.
        /// </summary>
        public override byte[] GetData() => new[]
        {
            (byte) (((byte)FluidType << 4) | FluidInstance),
            (byte) _fluidLevel,
            (byte) (_fluidLevel >> 8),
            (byte) _tankCapacity,
            (byte) (_tankCapacity >> 8),
            (byte) (_tankCapacity >> 16),
            (byte) (_tankCapacity >> 24),
            NMEAReserved
        };

        public override void SetData(byte[] data)
        {
            // Instance comes from the low nibble of byte 0 and type from the high nibble.
            FluidInstance = (byte)(data[0] & 0x0F);
            FluidType = (FluidType) (data[0] >> 4);
            _fluidLevel = (short)((data[2] << 8) | data[1]);
            _tankCapacity = (uint)((data[6] << 24) | (data[5] << 16)|(data[4] << 8) | data[3]);
            NMEAReserved = data[7];
        }

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
        {
            {nameof(FluidInstance), $"{FluidInstance}"},
            {nameof(FluidType), $"{FluidType}"},
            {nameof(FluidLevel), $"{FluidLevel}%"},
            {nameof(TankCapacity),$"{TankCapacity}cu-m"},
            {nameof(NMEAReserved),$"{NMEAReserved}"}
        };

        public override string GetName() => "Fluid Level";

        /// <summary>
        /// Reports FluidInstance as the only instance identifier of this group.
        /// </summary>
        public override IEnumerable<String> GetInstanceIds() =>
            new List<String>
            {
                nameof(FluidInstance)
            };

        /// <summary>
        /// Widths are in bits and add up to 64, matching the eight-byte payload.
        /// </summary>
        public override int GetFieldSize(int fieldNumber)
        {
            switch (fieldNumber)
            {
                case 1:
                    return 4; //Fluid instance
                case 2:
                    return 4; //Fluid type
                case 3:
                    return 16; //Fluid Level
                case 4:
                    return 32; //Tank Capacity
                case 5:
                    return 8; //NMEAReserved
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }
        }

        /// <summary>
        /// Level and capacity come back scaled through their properties, not as raw counts.
        /// </summary>
        public override dynamic GetFieldValue(int fieldNumber)
        {
            switch (fieldNumber)
            {
                case 1:
                    return FluidInstance;
                case 2:
                    return FluidType;
                case 3:
                    return FluidLevel;
                case 4:
                    return TankCapacity;
                case 5:
                    return NMEAReserved;
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }
        }

        /// <summary>
        /// Takes raw little-endian bytes. Field 2 reads the type from the low nibble of data[0],
        /// not the high one. Field 5 returns true without changing NMEAReserved, and an unknown
        /// field returns false rather than throwing.
        /// </summary>
        public override Boolean SetFieldValue(int fieldNumber, byte[] data)
        {
            switch(fieldNumber)
            {
                case 1:
                    FluidInstance = (byte) (data[0] & 0x0F);
                    return true;
                case 2:
                    FluidType = (FluidType) (byte)(data[0] & 0x0F);
                    return true;
                case 3:
                    _fluidLevel = (short) ((data[1]<<8) | data[0]);
                    return true;
                case 4:
                    _tankCapacity = (uint) ((data[3] << 24) | (data[2] << 16) | (data[1] << 8) | data[0]);
                    return true;
                case 5:
                    return true;
                default:
                    return false;
            }
        }

    }
}
