/*
 * Adapts the attribute-driven parameter group factory to RV CAN: the constructor hands two
 * assemblies to the base factory, the two GetIsSingleFrame overloads decide framing from the DGN,
 * CreateIdentifier turns raw CAN ids into RvCanId values, and GetPgnName maps a DGN to a display
 * name. The canId-based methods both go through RvCanId.FromCanId, so the DGN they see is the one
 * RvCanId.Pgn computes, which leaves out the destination byte for addressable groups. The framing
 * rule is written twice, once per overload, and the two copies must be changed together: only DGNs
 * 131021 and 131022 are treated as multi-frame.
 */
namespace EvveTra.Can.Rv
{
    using EvveTra.Can.J1939.Pgns;
    using EvveTra.Can.Messaging;

    /// <summary>
    /// The RV can parameter group factory.
    /// </summary>
    public class RvCanParameterGroupFactory : AttributeParameterGroupFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RvCanParameterGroupFactory"/> class.
        /// </summary>
        public RvCanParameterGroupFactory()
            : base()
        {
            // Registers the assembly that contains this factory with the base
            // AttributeParameterGroupFactory. The ParameterGroup-attributed DataGroupBase classes
            // in this namespace, such as CirculationPumpCommandDg on 0x1FE96, are declared in this
            // project; registration is the step that makes them available to the base factory.
            this.AddAssembly(this.GetType().Assembly);
            // IsoAddressClaimPg is referenced only to reach its assembly through
            // typeof(...).Assembly, which brings in the J1939 parameter groups from the
            // EvveTra.Can.J1939.Pgns namespace. This lets the ISO groups listed in GetPgnName,
            // such as address claim or request, be handled by the same factory as the RV groups.
            this.AddAssembly(typeof(IsoAddressClaimPg).Assembly);
        }

        /// <summary>
        /// The get is single frame.
        /// </summary>
        /// <param name="pgn">
        /// The DGN.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool GetIsSingleFrame(int pgn)
        {
            // Lookup by DGN matches the canId overload: 131021 and 131022 are multi-frame.
            return pgn != 131_021 && pgn != 131_022;
        }

        /// <summary>
        /// The get is single frame.
        /// </summary>
        /// <param name="canId">
        /// The can id.
        /// </param>
        /// <param name="isExtended">
        /// The is extended.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool GetIsSingleFrame(int canId, bool isExtended)
        {
            // FromCanId masks the id to its low 29 bits and splits it into priority (bits 26 to
            // 28), a 9-bit DgnHigh (bits 16 to 24), DgnLow (bits 8 to 15) and source address (bits
            // 0 to 7). It then sets IsExtended from the argument. For example, 0x1BFFCD42 gives
            // priority 6, DgnHigh 0x1FF, DgnLow 0xCD and source address 0x42.
            var rvCanId = RvCanId.FromCanId(canId, isExtended);
            // Pgn is DgnHigh shifted left by eight, combined with DgnLow only when DgnLow is not
            // an address. DgnLow counts as an address when DgnHigh is below 240 or lies from 256
            // to 383. In the example above, DgnHigh 511 is above 383, so DgnLow is kept: (511 <<
            // 8) | 205 = 131021. For an addressable group, any destination byte yields the same
            // DGN.
            var pgn = rvCanId.Pgn;
            // Must stay identical to the int pgn overload above. With the example id, the DGN is
            // 131021, so the frame is reported as multi-frame and false is returned. Every other
            // DGN, including ones with no data group class and no name in GetPgnName, is reported
            // as single-frame.
            return pgn != 131_021 && pgn != 131_022;
        }

        /// <summary>
        /// The create identifier.
        /// </summary>
        /// <param name="canId">
        /// The can id.
        /// </param>
        /// <param name="isExtended">
        /// The is extended.
        /// </param>
        /// <returns>
        /// The <see cref="IIdentifier"/>.
        /// </returns>
        public override IIdentifier CreateIdentifier(int canId, bool isExtended)
        {
            // Returns the parsed RvCanId as an IIdentifier. The priority, DGN parts and source
            // address always come from the low 29 bits of canId. IsExtended is taken from the
            // argument rather than from the id bits, because ParseCanIdentifier itself always sets
            // it to true and FromCanId then overwrites it.
            return RvCanId.FromCanId(canId, isExtended);
        }

        /// <summary>
        /// The get DGN name.
        /// </summary>
        /// <param name="pgn">
        /// The DGN.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string GetPgnName(int pgn)
        {
            // The keys are compared with the value produced by RvCanId.Pgn, so addressable groups
            // are matched without their destination byte. For example, 97280 is 0x17C00: its
            // DgnHigh of 0x17C (380) falls in the addressable range, so "Instance Assignment" is
            // returned whatever the destination. Likewise 59904 (DgnHigh 0xEA, 234) is "ISO
            // Request" for any destination. As a trace in the other direction,
            // CirculationPumpCommandDg's attribute value 0x1FE96 is 130710 and maps to "Circular
            // Pump Command". The underscores in labels such as 131_071 are only C# digit
            // separators, so that label equals 131071. C# rejects duplicate constant labels at
            // compile time, so each DGN can appear only once. Any DGN without a label falls to the
            // discard arm and returns "Unknown".
            return pgn switch
            {
                59392 => "ISO Acknowledgment",
                59904 => "ISO Request",
                60160 => "ISO Transport protocol Data Transfer",
                60928 => "ISO Address Claim",
                60416 => "ISO Connection Management; BAM; RTS",
                61184 => "Propietary",
                130762 => "Diagnostic Message",
                65259 => "Product Identification",
                130774 => "Manufaturer-Specific ADDRESS_CLAIM Request",
                98048 => "General Purpose Reset",
                97536 => "Download",
                97792 => "Terminal",
                97280 => "Instance Assignment",
                97024 => "Instance Status",
                130776 => "Generic Configuration Status",
                131_071 => "Date and Time Status",
                131_070 => "Set Date and Time Command",
                130720 => "GPS Date Time Status",
                131_069 => "DC Source Status 1",
                131_068 => "DC Source Status 2",
                131_067 => "DC Source Status 3",
                130761 => "DC Source Status 4",
                130760 => "DC Source Status 5",
                130759 => "DC Source Status 6",
                130732 => "DC Source Status 7",
                130731 => "DC Source Status 8",
                130730 => "DC Source Status 9",
                130729 => "DC Source Status 10",
                130725 => "DC Source Status 11",
                130724 => "DC Source Command",
                131_066 => "Communication Status 1",
                131_065 => "Communication Status 2",
                131_064 => "Communication Status 3",
                126720 => "Proprietary Addressable",
                131_063 => "Water Heater Status",
                131_062 => "Water Heater Command",
                130713 => "Water Heater Status 2",
                130711 => "Circular Pump Status",
                130710 => "Circular Pump Command",
                131_061 => "Gas Sensor Status",
                131_060 => "Chassis Mobility Status",
                130728 => "Chassis Mobility Status 2",
                131_059 => "Chassis Mobility Command",
                130695 => "Veichle Enviroment Status",
                130694 => "Veichle Enviroment Command",
                131_057 => "Air Suspension Command",
                131_058 => "Air Suspension Status",
                130769 => "Air Suspension Pressure Status",
                131_053 => "Leveling Control Status",
                131_054 => "Leveling Control Command",
                131_052 => "Hydralic Jack Control Status",
                131_051 => "Leveling Sensor Status",
                131_050 => "Hydralic Pump Status",
                131_049 => "Air Leveling Status",
                131_048 => "Slide Status",
                131_047 => "Slide Command",
                131_046 => "Slide Sensor Status",
                131_045 => "Slide Motor Status",
                131_044 => "Furnace Status",
                131_043 => "Furnace Command",
                131_042 => "Thermostat Status 1",
                130810 => "Thermostat Status 2",
                130809 => "Thermostat Command 1",
                130808 => "Thermostat Command 2",
                130807 => "Thermostat Schedule Status 1",
                130806 => "Thermostat Schedule Status 2",
                130805 => "Thermostat Schedule Command 1",
                130804 => "Thermostat Schedule Command 2",
                130972 => "Ambient Temperature",
                131_041 => "Air Conditioner Status",
                131_040 => "Air Conditioner Command",
                130971 => "Heap Pump Status",
                130970 => "Heap Pump Command",
                131_039 => "Generator AC Status 1",
                131_038 => "Generator AC Status 2",
                131_037 => "Generator AC Status 3",
                130964 => "Generator AC Status 4",
                130758 => "Generator DC Status 1",
                130757 => "Generator DC Configuration Status",
                130756 => "Generator DC Command",
                130754 => "Generator DC Equalization Status",
                130753 => "Generator DC Equalization Configuration Status",
                130752 => "Generator DC Equalization Configuration Command",
                131_036 => "Generator Status 1",
                131_035 => "Generator Status 2",
                131_034 => "Generator Command",
                131_033 => "Generator Starter Configuration Status",
                131_032 => "Generator Starter Configuration Command",
                131_031 => "Inverter AC Status 1",
                131_030 => "Inverter AC Status 2",
                131_029 => "Inverter AC Status 3",
                130959 => "Inverter AC Status 4",
                130958 => "Inverter AC Fault Configuration Status 1",
                130957 => "Inverter AC Fault Configuration Status 1",
                130956 => "Inverter AC Fault Configuration Command 1",
                130955 => "Inverter AC Fault Configuration Command 1",
                131_028 => "Inverter Status",
                131_027 => "Inverter Command",
                131_026 => "Inverter Configuration Status 1",
                131_025 => "Inverter Configuration Status 2",
                130766 => "Inverter Configuration Status 3",
                130715 => "Inverter Configuration Status 4",
                131_024 => "Inverter Configuration Command 1",
                131_023 => "Inverter Configuration Command 2",
                130765 => "Inverter Configuration Command 3",
                130714 => "Inverter Configuration Command 4",
                131_022 => "Inverter Statistic Status",
                131_021 => "Inverter APS Status",
                131_020 => "Inverter DC BUS Status",
                131_019 => "Inverter OPE Status",
                130792 => "Inverter DC Status",
                130749 => "Inverter Temperatur Status",
                131_018 => "Charger AC Status 1",
                131_017 => "Charger AC Status 2",
                131_016 => "Charger AC Status 3",
                130954 => "Charger AC Status 4",
                130953 => "Charger AC Fault Configuration Status 1",
                130952 => "Charger AC Fault Configuration Status 2",
                130951 => "Charger AC Fault Configuration Status 3",
                130950 => "Charger AC Fault Configuration Status 4",
                131_015 => "Charger Status",
                130723 => "Charger Status 2",
                131_014 => "Charger Configuration Status",
                131_013 => "Charger Command",
                131_012 => "Charger Configuration Command",
                130966 => "Charger Configuration Status 2",
                130965 => "Charger Configuration Command 2",
                130764 => "Charger Configuration Status 3",
                130763 => "Charger Configuration Command 3",
                130751 => "Charger Configuration Status 4",
                130750 => "Charger Configuration Command 4",
                130721 => "Charger Configuration Status 5",
                130722 => "Charger Configuration Command 5",
                130969 => "Charger Equalization Status",
                130968 => "Charger Equalization Configuration Status",
                130967 => "Charger Equalization Configuration Command",
                130747 => "Generic AC Status 1",
                130746 => "Generic AC Status 2",
                130745 => "Generic AC Status 3",
                130744 => "Generic AC Status 4",
                130743 => "Generic AC Fault Configuration Status 1",
                130742 => "Generic AC Fault Configuration Status 2",
                130741 => "Generic AC Fault Configuration Command 1",
                130740 => "Generic AC Fault Configuration Command 2",
                131_007 => "AC Load Status",
                130781 => "AC Load Status 2",
                131_006 => "AC Load Command",
                131_005 => "DC Load Status",
                130780 => "DC Load Status 2",
                131_004 => "DC Load Command",
                131_003 => "DC Dimmer Status 1",
                131_002 => "DC Dimmer Status 2",
                130778 => "DC Dimmer Status 3",
                131_001 => "DC Dimmer Command 1",
                130779 => "DC Dimmer Command 2",
                131_000 => "Digital Input Status",
                130775 => "Generic Indicator Status",
                130777 => "Generic Indicator Command",
                130784 => "DC Motor Control Status",
                130785 => "DC Motor Control Command",
                130_999 => "Tank Status",
                130_998 => "Tank Calibration Command",
                130_997 => "Tank Geometry",
                130_996 => "Tank Geometry Command",
                130_995 => "Water Pump Status",
                130_994 => "Water Pump Command",
                130_993 => "AutoFill Status",
                130_992 => "AutoFill Command",
                130_991 => "Waste Dump Status",
                130_990 => "Waste Dump Command",
                130_989 => "ATS AC Status 1",
                130_988 => "ATS AC Status 2",
                130_987 => "ATS AC Status 3",
                130949 => "ATS AC Status 4",
                130948 => "ATS AC Fault Configuration Status 1",
                130947 => "ATS AC Fault Configuration Status 2",
                130946 => "ATS AC Fault Configuration Command 1",
                130945 => "ATS AC Fault Configuration Command 2",
                130_986 => "ATS Status",
                130_985 => "ATS Command",
                130_981 => "Weather Status 1",
                130_980 => "Weather Status 2",
                130_979 => "Altimeter Status",
                130_978 => "Altimeter Command",
                130_977 => "Weather Calibrate Command",
                130_976 => "Compass Bearing Status",
                130_975 => "Compass Calibrate Command",
                130944 => "Generator Demand Status",
                130815 => "Generator Demand Command",
                130814 => "AGS Criterion Status",
                130770 => "AGS Criterion Status 2",
                130813 => "AGS Criterion Command",
                130791 => "Generator Demand Configuration Status",
                130773 => "AGS Demand Configuration Status",
                130790 => "Generator Demand Configuration Command",
                130772 => "AGS Demand Configuration Command",
                130812 => "Floor Heat Status",
                130811 => "Floor Heat Command",
                130801 => "Tire Raw Status",
                130800 => "Tire Status",
                130799 => "Tire Slow Leak Alarm",
                130798 => "Tire Temperature Configuration Status",
                130797 => "Tire Pressure Configuration Status",
                130794 => "Tire ID Status",
                130793 => "Tire ID Command",
                130803 => "Awning Status",
                130802 => "Awning Command",
                130782 => "Window Shade Control Status",
                130783 => "Window Shade Control Command",
                130789 => "Lock Status",
                130788 => "Lock Command",
                130787 => "Window Status",
                130786 => "Window Command",
                65267 => "GPS Position",
                130771 => "GPS Status",
                130768 => "DC Disconnect Status",
                130767 => "DC Disconnect Command",
                130739 => "Solar Controller Status",
                130738 => "Solar Controller Configuration Status",
                130737 => "Solar Controller Command",
                130736 => "Solar Controller Configuration Command",
                130735 => "Solar Equalization Status",
                130734 => "Solar Equalization Configuration Status",
                130733 => "Solar Equalization Configuration Command",
                130727 => "Roof Fan Status",
                130726 => "Roof Fan Command",
                130719 => "Generic Alarm Status",
                130718 => "Generic Alarm Command",
                130697 => "Step Status",
                130696 => "Step Command",
                130709 => "Battery Status 1",
                130708 => "Battery Status 2",
                130707 => "Battery Status 3",
                130706 => "Battery Status 4",
                130705 => "Battery Status 5",
                130704 => "Battery Status 6",
                130703 => "Battery Status 7",
                130702 => "Battery Status 8",
                130701 => "Battery Status 9",
                130700 => "Battery Status 10",
                130699 => "Battery Status 11",
                130698 => "Battery Command",
                93952 => "DC Component Driver Status 1",
                93696 => "DC Component Driver Status 2",
                93440 => "DC Component Driver Status 3",
                93184 => "DC Component Driver Status 4",
                92672 => "DC Component Driver Setting 1",
                92416 => "DC Component Driver Setting 2",
                90368 => "DC Component Driver Settings Command 1",
                90624 => "DC Component Driver Settings Command 2",
                _ => $"Unknown"
            };
        }
    }
}
