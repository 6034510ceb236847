using EvveTra.Can.Messaging;
using EvveTra.Can.Rv.Dgns.LevelingControl;
using EvveTra.Can.J1939;

namespace EvveTra.Can.Rv.Dgns
{
    /// <summary>
    /// Eight-byte leveling status. Apart from byte 0, every field is a two-bit slot, packed from
    /// the least significant bits upward. GetData and Populate must use the same shift for each
    /// field, or values land in a neighbour's slot.
    /// </summary>
    [ParameterGroup(131053)]
    public class LevelingControlStatusDg : DataGroupBase
    {
        /// <summary>
        /// The operational status mode of the leveling and stability control system
        /// </summary>
        public LevelingStatusOperationMode OperatingMode { get; set; }

        /// <summary>
        /// The current automatic jack stabilization status from the diagnostic LCD
        /// </summary>
        public AutomaticJackStabilizationStatus AutomaticJackStabilizationStatus { get; set; }

        /// <summary>
        /// The current Air Leveling sleep mode (comfort feature) from the diagnostic LCD
        /// </summary>
        public AirLevelingSleepMode AirLevelingSleepMode { get; set; }

        /// <summary>
        /// The current Air Re-leveling mode (comfort feature) from the diagnostic LCD
        /// </summary>
        public AirReLevelingMode AirReLevelingMode { get; set; }

        public ExcessiveSlopeInitialWarning ExcessiveSlopeInitialWarning { get; set; }

        public ExcessiveSlopeFinalWarning ExcessiveSlopeFinalWarning { get; set; }

        public LevelingSystemMasterWarning LevelingSystemMasterWarning { get; set; }

        /// <summary>
        /// Control status for Jack Retracting/Air Spring Dumping for Leg 3 (Left-Rear, Rear)
        /// </summary>
        public JackLevelingControl JackRetractingOrAirSpringDumpingLeftRear { get; set; }

        /// <summary>
        /// Control status for Jack Extending/Air Spring Filling for Leg 3 (Left-Rear, Rear)
        /// </summary>
        public JackLevelingControl JackExtendingOrAirSpringFillingLeftRear { get; set; }

        /// <summary>
        /// Control status for Jack Retracting/Air Spring Dumping for Leg 4 (Right-Front, Passenger-Front)
        /// </summary>
        public JackLevelingControl JackRetractingOrAirSpringDumpingRightFront { get; set; }

        /// <summary>
        /// Control status for Jack Extending/Air Spring Filling for Leg 4 (Right-Front, Passenger-Front)
        /// </summary>
        public JackLevelingControl JackExtendingOrAirSpringFillingRightFront { get; set; }

        /// <summary>
        /// Control status for Jack Retracting/Air Spring Dumping for Leg 5 (Right-Rear, Passenger-Rear)
        /// </summary>
        public JackLevelingControl JackRetractingOrAirSpringDumpingRightRear { get; set; }

        /// <summary>
        /// Control status for Jack Extending/Air Spring Filling for Leg 5 (Right-Rear, Passenger-Rear)
        /// </summary>
        public JackLevelingControl JackExtendingOrAirSpringFillingRightRear { get; set; }

        /// <summary>
        /// Control status for Jack Retracting/Air Spring Dumping for Leg 6 (Left-Front, Driver-Side-Front)
        /// </summary>
        public JackLevelingControl JackRetractingOrAirSpringDumpingLeftFront { get; set; }

        /// <summary>
        /// Control status for Jack Extending/Air Spring Filling for Leg 6 (Left-Front, Driver-Side-Front)
        /// </summary>
        public JackLevelingControl JackExtendingOrAirSpringFillingLeftFront { get; set; }

        /// <summary>
        /// Control status for Jack Retracting/Air Spring Dumping for Leg 7 (Left-Middle, Driver-Side-Middle)
        /// </summary>
        public byte JackRetractingOrAirSpringDumpingLeftMiddle { get; set; }

        /// <summary>
        /// Control status for Jack Extending/Air Spring Filling for Leg 7 (Left-Middle, Driver-Side-Middle)
        /// </summary>
        public byte JackExtendingOrAirSpringFillingLeftMiddle { get; set; }

        /// <summary>
        /// Control status for Jack Retracting/Air Spring Dumping for Leg 8 (Right-Middle, Passenger-Middle)
        /// </summary>
        public byte JackRetractingOrAirSpringDumpingRightMiddle { get; set; }

        /// <summary>
        /// Control status for Jack Extending/Air Spring Filling for Leg 8 (Right-Middle, Passenger-Middle)
        /// </summary>
        public byte JackExtendingOrAirSpringFillingRightMiddle { get; set; }

        /// <summary>
        /// Control status for Jack Retracting/Air Spring Dumping for Leg 9 (Left/Right-Front/Tongue)
        /// </summary>
        public byte JackRetractingOrAirSpringDumpingTongue { get; set; }

        /// <summary>
        /// Control status for Jack Extending/Air Spring Filling for Leg 9 (Left/Right-Front/Tongue)
        /// </summary>
        public byte JackExtendingOrAirSpringFillingTongue { get; set; }

        /// <summary>
        /// Indicates status of vehicle brake
        /// </summary>
        public byte ParkBreak { get; set; }

        /// <summary>
        /// Indicates status of vehicle ignition
        /// </summary>
        public byte IgnitionKey { get; set; }

        /// <summary>
        /// Indicates if voltage supplying the leveling controller is too low
        /// </summary>
        public byte LowVoltage { get; set; }

        /// <summary>
        /// Alert messages like temperature or pressure limitations.
        /// </summary>
        public byte OtherLockout { get; set; }

        /// <summary>
        /// Every status group in this file reports Priority.Three except tank and thermostat, which
        /// use Priority.Six.
        /// </summary>
        public override Priority DefaultPriority
        {
            get { return Priority.Three; }
        }

        public override bool IsSingleFrame
        {
            get { return true; }
        }

        /// <summary>
        /// Enum values are cast straight into their slots without masking. A value above 3 would
        /// spill into the next field's bits.
        /// </summary>
        public override byte[] GetData()
        {
            // Byte 1 uses only bits 0-5: stabilization at 0, sleep mode at 2, re-leveling at 4.
            // Byte 2 follows the same pattern for the three warnings. Bytes 3 to 6 give each leg a
            // retract pair then an extend pair. For example, left-rear extend = 1 with everything
            // else 0 gives byte 3 = 0b0000_0100.
            var data = new byte[] {
                (byte)OperatingMode,
                (byte)((byte)AirReLevelingMode << 4
                | (byte)AirLevelingSleepMode << 2
                | (byte)AutomaticJackStabilizationStatus),
                (byte)((byte)LevelingSystemMasterWarning << 4
                | (byte)ExcessiveSlopeFinalWarning << 2
                | (byte)ExcessiveSlopeInitialWarning),
                (byte)((byte)JackExtendingOrAirSpringFillingRightFront << 6
                | (byte)JackRetractingOrAirSpringDumpingRightFront << 4
                | (byte)JackExtendingOrAirSpringFillingLeftRear << 2
                | (byte)JackRetractingOrAirSpringDumpingLeftRear),
                (byte)(
                (byte)JackExtendingOrAirSpringFillingLeftFront << 6
                | (byte)JackRetractingOrAirSpringDumpingLeftFront << 4
                | (byte)JackExtendingOrAirSpringFillingRightRear << 2
                | (byte)JackRetractingOrAirSpringDumpingRightRear),
                (byte)(JackExtendingOrAirSpringFillingRightMiddle << 6
                | JackRetractingOrAirSpringDumpingRightMiddle << 4
                | JackExtendingOrAirSpringFillingLeftMiddle << 2
                | JackRetractingOrAirSpringDumpingLeftMiddle),
                (byte)(JackExtendingOrAirSpringFillingTongue << 2
                 | JackRetractingOrAirSpringDumpingTongue),
                (byte)(OtherLockout << 6
                 | LowVoltage << 4
                 | IgnitionKey << 2
                 | ParkBreak)
            };

            return data;
        }

        protected override void Populate(byte[] data)
        {
            // Byte 0 holds the whole operating mode, so it is cast without a mask.
            OperatingMode = (LevelingStatusOperationMode)data[0];
            // Each read masks with 0b11 after shifting, so neighbouring fields never leak in. The
            // two high bits of bytes 1 and 2 are ignored.
            AutomaticJackStabilizationStatus = (AutomaticJackStabilizationStatus)(data[1] & 0b_11);
            AirLevelingSleepMode = (AirLevelingSleepMode)((data[1] >> 2) & 0b_11);
            AirReLevelingMode = (AirReLevelingMode)((data[1] >> 4) & 0b_11);

            ExcessiveSlopeInitialWarning = (ExcessiveSlopeInitialWarning)(data[2] & 0b_11);
            ExcessiveSlopeFinalWarning = (ExcessiveSlopeFinalWarning)((data[2] >> 2) & 0b_11);
            LevelingSystemMasterWarning = (LevelingSystemMasterWarning)((data[2] >> 4) & 0b_11);

            // Within byte 3, left-rear sits in the low nibble and right-front in the high nibble.
            // This is the opposite of the property declaration order, so keep the shifts matched
            // to GetData.
            JackRetractingOrAirSpringDumpingLeftRear = (JackLevelingControl)(data[3] & 0b_11);
            JackExtendingOrAirSpringFillingLeftRear = (JackLevelingControl)((data[3] >> 2) & 0b_11);
            JackRetractingOrAirSpringDumpingRightFront = (JackLevelingControl)((data[3] >> 4) & 0b_11);
            JackExtendingOrAirSpringFillingRightFront = (JackLevelingControl)((data[3] >> 6) & 0b_11);

            JackRetractingOrAirSpringDumpingRightRear = (JackLevelingControl)(data[4] & 0b_11);
            JackExtendingOrAirSpringFillingRightRear = (JackLevelingControl)((data[4] >> 2) & 0b_11);
            // Byte 4 puts right-rear in the low nibble and left-front in the high nibble.
            JackRetractingOrAirSpringDumpingLeftFront = (JackLevelingControl)((data[4] >> 4) & 0b_11);
            JackExtendingOrAirSpringFillingLeftFront = (JackLevelingControl)((data[4] >> 6) & 0b_11);

            JackRetractingOrAirSpringDumpingLeftMiddle = (byte)(data[5] & 0b_11);
            JackExtendingOrAirSpringFillingLeftMiddle = (byte)((data[5] >> 2) & 0b_11);
            JackRetractingOrAirSpringDumpingRightMiddle = (byte)((data[5] >> 4) & 0b_11);
            JackExtendingOrAirSpringFillingRightMiddle = (byte)((data[5] >> 6) & 0b_11);

            // Only the low nibble of byte 6 carries the tongue leg. The upper four bits are not
            // read.
            JackRetractingOrAirSpringDumpingTongue = (byte)(data[6] & 0b_11);
            JackExtendingOrAirSpringFillingTongue = (byte)((data[6] >> 2) & 0b_11);

            // Byte 7 packs the lockouts: park brake at bits 0-1, ignition at 2-3, low voltage at
            // 4-5, other at 6-7.
            ParkBreak = (byte)(data[7] & 0b_11);
            IgnitionKey = (byte)((data[7] >> 2) & 0b_11);
            LowVoltage = (byte)((data[7] >> 4) & 0b_11);
            OtherLockout = (byte)((data[7] >> 6) & 0b_11);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                { "OperatingMode", $"{ OperatingMode }" },
                { "AutomaticJackStabilizationStatus", $"{ AutomaticJackStabilizationStatus }" },
                { "AirLevelingSleepMode", $"{ AirLevelingSleepMode }" }
            };
        }

        public override string GetName()
        {
            return "Leveling Control Status";
        }
    }

    /// <summary>
    /// Jack status: byte 0 splits into two nibbles. Bytes 1-4 hold two-bit extension and stability
    /// slots for four main and four auxiliary jacks.
    /// </summary>
    [ParameterGroup(131052)]
    public class LevelingJackStatusDg : DataGroupBase
    {
        public JackType JackType { get; set; }

        /// <summary>
        /// How many jacks attached to controller.
        /// </summary>
        public byte NumberOfJacks { get; set; }

        public Extension ExtensionLeftRear { get; set; }

        public Extension ExtensionRightFront { get; set; }

        public Extension ExtensionRightRear { get; set; }

        public Extension ExtensionLeftFront { get; set; }

        public Extension ExtensionAuxiliaryJack1 { get; set; } //Auxiliary Jack = AJ
        public Extension ExtensionAuxiliaryJack2 { get; set; } //Auxiliary Jack = AJ
        public Extension ExtensionAuxiliaryJack3 { get; set; } //Auxiliary Jack = AJ
        public Extension ExtensionAuxiliaryJack4 { get; set; } //Auxiliary Jack = AJ

        public Stability StabilityLeftRear { get; set; }

        public Stability StabilityRightFront { get; set; }

        public Stability StabilityRightRear { get; set; }

        public Stability StabilityLeftFront { get; set; }

        public Stability StabilityAuxiliaryJack1 { get; set; }
        public Stability StabilityAuxiliaryJack2 { get; set; }
        public Stability StabilityAuxiliaryJack3 { get; set; }
        public Stability StabilityAuxiliaryJack4 { get; set; }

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
            // Byte 0 is the jack count in the high nibble and the jack type in the low nibble. A
            // count above 15 loses its upper bits in the byte cast. For example, 4 hydraulic-type
            // jacks of type 2 gives 0x42.
            var data = new byte[]
            {
                (byte)((NumberOfJacks << 4)
                 | (byte)JackType),
                (byte)((byte)ExtensionLeftFront << 6
                | (byte)ExtensionRightRear << 4
                | (byte)ExtensionRightFront << 2
                | (byte)ExtensionLeftRear),
                (byte)((byte)ExtensionAuxiliaryJack4 << 6
                | (byte)ExtensionAuxiliaryJack3 << 4
                | (byte)ExtensionAuxiliaryJack2 << 2
                | (byte)ExtensionAuxiliaryJack1),
                (byte)((byte)StabilityLeftFront << 6
                | (byte)StabilityRightRear << 4
                | (byte)StabilityRightFront << 2
                | (byte)StabilityLeftRear),
                (byte)((byte)StabilityAuxiliaryJack4 << 6
                | (byte)StabilityAuxiliaryJack3 << 4
                | (byte)StabilityAuxiliaryJack2 << 2
                | (byte)StabilityAuxiliaryJack1),
                (byte)0xFF,
                (byte)0xFF,
                (byte)0xFF
            };

            return data;
        }

        protected override void Populate(byte[] data)
        {
            JackType = (JackType)(data[0] & 0b_1111);
            // The mask is applied before the shift, so the count is 0-15. For example, 0x42
            // decodes to 4 jacks of type 2.
            NumberOfJacks = (byte)((data[0] & 0b_11110000) >> 4);

            // Bytes 1 and 3 use the same leg order from bit 0 upward: left-rear, right-front,
            // right-rear, left-front.
            ExtensionLeftRear = (Extension)(data[1] & 0b_11);
            ExtensionRightFront = (Extension)((data[1] >> 2) & 0b_11);
            ExtensionRightRear = (Extension)((data[1] >> 4) & 0b_11);
            ExtensionLeftFront = (Extension)((data[1] >> 6) & 0b_11);

            ExtensionAuxiliaryJack1 = (Extension)(data[2] & 0b_11);
            ExtensionAuxiliaryJack2 = (Extension)((data[2] >> 2) & 0b_11);
            ExtensionAuxiliaryJack3 = (Extension)((data[2] >> 4) & 0b_11);
            ExtensionAuxiliaryJack4 = (Extension)((data[2] >> 6) & 0b_11);

            StabilityLeftRear = (Stability)(data[3] & 0b_11);
            StabilityRightFront = (Stability)((data[3] >> 2) & 0b_11);
            StabilityRightRear = (Stability)((data[3] >> 4) & 0b_11);
            StabilityLeftFront = (Stability)((data[3] >> 6) & 0b_11);

            StabilityAuxiliaryJack1 = (Stability)(data[4] & 0b_11);
            StabilityAuxiliaryJack2 = (Stability)((data[4] >> 2) & 0b_11);
            StabilityAuxiliaryJack3 = (Stability)((data[4] >> 4) & 0b_11);
            StabilityAuxiliaryJack4 = (Stability)((data[4] >> 6) & 0b_11);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                { "JackType", $"{ JackType }" },
                { "NumberOfJacks", $"{ NumberOfJacks }" },
                { "ExtensionLeftRear", $"{ ExtensionLeftRear }" },
                { "ExtensionRightFront", $"{ ExtensionRightFront }" },
                { "ExtensionRightRear", $"{ ExtensionRightRear }" },
                { "ExtensionLeftFront", $"{ ExtensionLeftFront }" },
                { "ExtensionAuxiliaryJack1", $"{ ExtensionAuxiliaryJack1 }" },
                { "ExtensionAuxiliaryJack2", $"{ ExtensionAuxiliaryJack2 }" },
                { "ExtensionAuxiliaryJack3", $"{ ExtensionAuxiliaryJack3 }" },
                { "ExtensionAuxiliaryJack4", $"{ ExtensionAuxiliaryJack4 }" },
                { "StabilityLeftRear", $"{ StabilityLeftRear }" },
                { "StabilityRightFront", $"{ StabilityRightFront }" },
                { "StabilityRightRear", $"{ StabilityRightRear }" },
                { "StabilityLeftFront", $"{ StabilityLeftFront }" },
                { "StabilityAuxiliaryJack1", $"{ StabilityAuxiliaryJack1 }" },
                { "StabilityAuxiliaryJack2", $"{ StabilityAuxiliaryJack2 }" },
                { "StabilityAuxiliaryJack3", $"{ StabilityAuxiliaryJack3 }" },
                { "StabilityAuxiliaryJack4", $"{ StabilityAuxiliaryJack4 }" }
            };
        }

        public override string GetName()
        {
            return "Leveling Jack Status";
        }
    }

    /// <summary>
    /// Inclinometer status: byte 0 holds four two-bit attitudes. Pitch, roll and secondary pitch
    /// follow as little-endian 16-bit raw values, and byte 7 is the instance.
    /// </summary>
    [ParameterGroup(131051)]
    public class LevelingSensorStatusDg : DataGroupBase
    {
        /// <summary>
        /// Indicates if DriveSide Leg is Extended by Air or Jack Legs (Air-Bag Only)
        /// </summary>
        public VehicleAttitude VehicleAttitudeDriverSide { get; set; }

        /// <summary>
        /// Indicates if Front Leg is Extended by Air or Jack Legs (Air-Bag Only)
        /// </summary>
        public VehicleAttitude VehicleAttitudeFront { get; set; }

        /// <summary>
        /// Indicates if PassengerSide Leg is Extended by Air or Jack Legs (Air-Bag Only)
        /// </summary>
        public VehicleAttitude VehicleAttitudePassengerSide { get; set; }

        /// <summary>
        /// Indicates if Rear Leg is Extended by Air or Jack Legs (Air-Bag Only)
        /// </summary>
        public VehicleAttitude VehicleAttitudeRear { get; set; }

        /// <summary>
        /// Pitch sensor measurement from the Main Leveling InClinometerMotion Sensor
        /// </summary>
        public double Pitch
        {
            get
            {
                // The raw value is offset by 25600 and scaled by 1/128 degree. For example, raw
                // 25600 gives 0.0 and raw 25728 gives +1.0.
                return (_pitch - 25600) / 128.0;
            }
            set
            {
                // Inverse of the getter: -2.5 degrees is stored as -320 + 25600 = 25280 (0x62C0),
                // which is sent as C0 62.
                _pitch = (ushort)((value * 128) + 25600);
            }
        }
        private int _pitch;

        /// <summary>
        /// Roll sensor measurement from the Main Leveling InClinometerMotion Sensor
        /// </summary>
        public double Roll
        {
            get
            {
                // Same scaling as Pitch. Raw 25472 reads as -1.0.
                return (_roll - 25600) / 128.0;
            }
            set
            {
                // The cast to int truncates toward zero, so sub-1/128-degree fractions are
                // dropped.
                _roll = (int)((value * 128) + 25600);
            }
        }
        private int _roll;

        /// <summary>
        /// Pitch sensor measurement from the Secondary Leveling InClinometerMotion Sensor
        /// </summary>
        public double SecondaryPitch
        {
            get
            {
                return (_secondaryPitch - 25600) / 128.0;
            }
            set
            {
                _secondaryPitch = (int)((value * 128) + 25600);
            }
        }
        private int _secondaryPitch;

        /// <summary>
        /// 0 corresponds to the front, rear, driver and passenger Min/Max command
        /// 1 corresponds to the middle Min/Max command
        /// 2 to multiple strut groups
        /// 3 to multiple axle groups
        /// 4 to individual leg level measurements
        /// </summary>
        public byte Instance { get; set; }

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
            // Every 16-bit value is written low byte first, so bytes 1-2, 3-4 and 5-6 are each
            // little-endian. Populate reassembles them in the same order.
            var data = new byte[] {
                (byte)((byte)VehicleAttitudeRear << 6
                    | (byte)VehicleAttitudePassengerSide << 4
                    | (byte)VehicleAttitudeFront << 2
                    | (byte)VehicleAttitudeDriverSide),
                //pitch
                (byte)(0xFF & _pitch),
                (byte)(0xFF & (_pitch >> 8)),
                //roll
                (byte)(0xFF & _roll),
                (byte)(0xFF & (_roll >> 8)),
                //secondary pitch
                (byte)(0xFF & _secondaryPitch),
                (byte)(0xFF & (_secondaryPitch >> 8)),
                Instance };

                return data; 
        }

        protected override void Populate(byte[] data)
        {
            VehicleAttitudeDriverSide = (VehicleAttitude)(data[0] & 0b_11);
            // Masking before the shift is equivalent to the shift-then-mask form used in the other
            // groups.
            VehicleAttitudeFront = (VehicleAttitude)((data[0] & 0b_1100) >> 2);
            VehicleAttitudePassengerSide = (VehicleAttitude)((data[0] & 0b_110000) >> 4);
            VehicleAttitudeRear = (VehicleAttitude)((data[0] & 0b_11000000) >> 6);
            
            _pitch = (ushort)((data[2] << 8) | data[1]);
            // Roll and secondary pitch are reassembled into a short, so raw values of 0x8000 and
            // above become negative before the offset is applied.
            _roll = (short)((data[4] << 8) | data[3]);
            _secondaryPitch = (short)((data[6] << 8) | data[5]);

            // Instance is sent as a whole byte. Its meaning (0-4) is described on the property.
            Instance = data[7];
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                { "VehicleAttitudeDriverSide", $"{ VehicleAttitudeDriverSide }" },
                { "VehicleAttitudeFront", $"{ VehicleAttitudeFront }" },
                { "VehicleAttitudePassengerSide", $"{ VehicleAttitudePassengerSide }" },
                { "VehicleAttitudeRear", $"{ VehicleAttitudeRear }" },
                { "Pitch", $"{ Pitch }" },
                { "Roll", $"{ Roll }" },
                { "SecondaryPitch", $"{ SecondaryPitch }" },
                { "Instance", $"{ Instance }" }
            };
        }

        public override string GetName()
        {
            return "Leveling Sensor Status";
        }
    }
}
