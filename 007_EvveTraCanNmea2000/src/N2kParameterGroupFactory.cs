using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000
{
    /// <summary>
    /// Maps NMEA 2000 group numbers to framing and display names, and registers group types from
    /// the J1939 assembly and this one.
    /// </summary>
    public class N2kParameterGroupFactory : AttributeParameterGroupFactory
    {
        /// <summary>
        /// Returns true when the group fits in one frame and false when it is sent as a multi-frame
        /// packet. Ranges are checked before the table, so a number inside a range never reaches
        /// the switch.
        /// </summary>
        public static bool IsSingleFrame(int pgn)
        {
            // 0xFF00-0xFFFF (65280-65535) is the global single-frame proprietary range.
            if (pgn >= 0xff00 && pgn <= 0xffff)
                return true;
            // 0x1FF00-0x1FFFF (130816-131071) is the global fast-packet proprietary range.
            if (pgn >= 0x1ff00 && pgn <= 0x1ffff)
                return false;

            // The first block of cases returns true and the second returns false. The default at
            // the end is also true, so the first block only documents the choice. Only the false
            // block changes the result.
            switch (pgn)
            {
                case 59392:   // ISO Acknowledgment
                case 59904:
                case 60160:
                case 60416:
                case 60928:   // ISO Address Claim
                case 61184:
                case 126992:  // System time
                case 126993:  // Heartbeat
                case 127245:  // Rudder
                case 127250:  // Vessel Heading
                case 127251:  // Rate of turn
                case 127252:  // Heave
                case 127257:  // Attitude
                case 127258:  // Magnetic variation
                case 127488:  // Engine Parameters; Rapid Update
                case 127493:  // Transmission Parameters; Dynamic
                case 127500:  // Load Controller Connection State
                case 127501:  // Binary status Report
                case 127502:  // Switch Bank Control
                case 127505:  // Fluid Level
                case 127508:  // Battery status
                case 127744:
                case 127745:
                case 127746:
                case 127747:
                case 127748:
                case 127749:
                case 127750:
                case 127751:
                case 128259:  // Speed; Water Referenced
                case 128267:  // Water Depth
                case 129025:  // Position Rapid Update
                case 129026:  // COG & SOG Rapid Update
                case 129027:  // Position Delta; High Precision Rapid Update
                case 129028:  // Altitude Delta; High Precision Rapid Update
                case 129033:  // Local Time Offset
                case 129283:  // Cross Track Error
                case 129291:  // Set & Drift; Rapid Update
                case 129539:  // GNSS DOPs
                case 129546:  // GNSS RAIM Settings
                case 129550:  // GNSS Differental Correction Receiver Interface
                case 130306:  // Wind Data
                case 130310:  // Environmental Parameters - DEPRECATED
                case 130312:  // Temperature - DEPRECATED
                case 130313:  // Humidity
                case 130314:  // Actual Pressure
                case 130315:  // Set Pressure
                case 130316:  // Temperature; Extended Range
                case 130560:  // Payload Mass
                case 130576:  // Trim Tab Status
                case 130582:  // Entertainment - Zone Volume Status
                case 130585:  // Entertainment - Bluetooth Source Status
                    return true;
                // The list below is multi frame,
                // anything not listed is assumed single frame
                case 65240:  // ISO Commanded Address
                case 126208:  // Request/Commanand/Acknowledge Group Function
                case 126464:  // Received/Transmit PGNs Group Function
                case 126983:  // Alert
                case 126984:  // Alert Response
                case 126985:  // Alert Text
                case 126986:  // Alert Configuration
                case 126987:  // Alert Threshold
                case 126988:  // Alert Value
                case 127233:  // Man overboard notification
                case 127237:  // Heading track control
                case 126996:  // Product information
                case 126998:  // Configuration Information
                case 127489:  // Engine Parameters; Dynamic
                case 127496:  // Trip Fuel Consumption; Vessel
                case 127497:  // Trip Fuel Consumption; Engine
                case 127498:  // Engine Parameters; Static
                case 127503:  // AC Input Status (Deprecated)
                case 127504:  // AC output Status (Deprecated)
                case 127506:  // DC Detailed status
                case 127507:  // Charger status (Deprecated)
                case 127509:  // Inverter status (Deprecated)
                case 127510:  // Charger Configuration Status
                case 127511:  // Inverter Configuration Status
                case 127512:  // AGS Configuration Status
                case 127513:  // Battery Configuration Status
                case 127514:  // AGS Status
                case 128275:  // Distance Log
                case 128520:  // Tracked Target Data
                case 129029:  // GNSS Position Data
                case 129038:  // AIS Class A Position Report
                case 129039:  // AIS Class B Position Report
                case 129040:  // AIS Class B Extended Position Report
                case 129041:  // AIS Aids to Navigation (AtoN) Report
                case 129044:  // Datum
                case 129045:  // User Datum Settings
                case 129284:  // Navigation Data
                case 129285:  // Navigation Route/WP information
                case 129301:  // Time to/from Mark
                case 129302:  // Bearing and Distance between two Marks
                case 129538:  // GNSS Control Status
                case 129540:  // GNSS Sats in View
                case 129541:  // GPS Almanac Data
                case 129542:  // GNSS Pseudorange Noise Statistics
                case 129545:  // GNSS RAIM Output
                case 129547:  // GNSS Pseudorange Error Statics
                case 129549:  // DGNSS Corrections
                case 129551:  // GNSS Differental Correction Receiver Signal
                case 129556:  // GLONASS Almanac Data
                case 129792:  // AIS DGNSS Brodcast Binary Message
                case 129793:  // AIS UTC and Date Report
                case 129794:  // AIS Class A Static and Voyage Related Data
                case 129795:  // AIS Addressed Binary Message
                case 129796:  // AIS Acknowledge
                case 129797:  // AIS Binary Brodcast Message
                case 129798:  // AIS SAR Aircraft Position Report
                case 129799:  // Radio Frequency/Mode/Power
                case 129800:  // AIS UTC/Date Inquiry
                case 129801:  // AIS Addressed Safty Related Message
                case 129802:  // AIS Addressed Safty Related Broadcast Message
                case 129803:  // AIS Interrogation
                case 129804:  // AIS Assignment Mode Command
                case 129805:  // AIS Data Link Management Message
                case 129806:  // AIS Channel Management
                case 129807:  // AIS Group Assignment
                case 129808:  // DSC Call Information
                case 129809:  // AIS Class B CS Static Data Report; Part A
                case 129810:  // AIS Class B CS Static Data Report; Part B
                case 129811:  // AIS Single Slot Binary Message
                case 129812:  // AIS Multi Slot Binary Message
                case 129813:  // AIS Long-Range Broadcast Message
                case 130052:  // Loran-C TD Data
                case 130053:  // Loran-C Range Data
                case 130054:  // Loran-C Signal Data
                case 130060:  // Label
                case 130061:  // Channel Source Configuration
                case 130064:  // Route and WP Service - Database List
                case 130065:  // Route and WP Service - Route List
                case 130066:  // Route and WP Service - Route/WP-List Attributes
                case 130067:  // Route and WP Service - Route - WP Name & Position
                case 130068:  // Route and WP Service - Route - WP Name
                case 130069:  // Route and WP Service - XTE Limit & Navigation Method
                case 130070:  // Route and WP Service - WP Comment
                case 130071:  // Route and WP Service - Route Comment
                case 130072:  // Route and WP Service - Database Comment
                case 130073:  // Route and WP Service - Radius of Turn
                case 130074:  // Route and WP Service - WP List - WP Name & Position
                case 130320:  // Tide Station Data
                case 130321:  // Salinity Station Data
                case 130322:  // Current Station Data
                case 130323:  // Meteorological Station Data
                case 130324:  // Moored Buoy Station Data
                case 130567:  // Watermaker Input Setting and Status
                case 130569:  // Entertainment - Current File and Status
                case 130570:  // Entertainment - Library Data File
                case 130571:  // Entertainment - Library Data Group
                case 130572:  // Entertainment - Library Data Search
                case 130573:  // Entertainment - Supported Source Data
                case 130574:  // Entertainment - Supported Zone Data
                case 130577:  // Direction Data
                case 130578:  // Vessel Speed Components
                case 130580:  // Entertainment - System Configuration Status
                case 130581:  // Entertainment - Xone Configuration Status
                case 130583:  // Entertainment - Available Audio EQ Presets
                case 130584:  // Entertainment - Bluetooth Devices
                // 126720 lies outside both proprietary ranges, so it is listed explicitly as
                // multi-frame.
                case 126720:  // Proprietary Fast-Packet Destination Addressable
                    return false;
            }
            // An unlisted group number is treated as single frame, so an unknown multi-frame group
            // will be parsed frame by frame.
            return true;
        }
        /// <summary>
        /// Names follow the same range-first order as IsSingleFrame.
        /// </summary>
        public override string GetPgnName(int pgn)
        {
            if (pgn >= 0xff00 && pgn <= 0xffff)
                return "Single frame proprietary, Destination Global";
            if (pgn >= 0x1ff00 && pgn <= 0x1ffff)
                return "Fast-packet proprietary, Destination Global";
            switch (pgn)
            {
                case 59392:
                    return "ISO Acknowledgment";
                case 59904:
                    return "ISO Request";
                case 60160:
                    return "ISO Transport protocol Data Transfer";
                case 60416:
                    return "Connection Management; BAM; RTS";
                case 60928:
                    return "ISO Address Claim";
                case 126992:
                    return "System time";
                case 126993:
                    return "Heartbeat";
                case 127245:
                    return "Rudder";
                case 127250:
                    return "Vessel Heading";
                case 127251:
                    return "Rate of turn";
                case 127252:
                    return "Heave";
                case 127257:
                    return "Attitude";
                case 127258:
                    return "Magnetic variation";
                case 127488:
                    return "Engine Parameters; Rapid Update";
                case 127489:
                    return "Engine Parameters; Dynamic";
                case 127493:
                    return "Transmission Parameters; Dynamic";
                case 127500:
                    return "Load Controller Connection State";
                case 127501:
                    return "Binary status Report";
                case 127502:
                    return "Switch Bank Control";
                case 127505:
                    return "Fluid Level";
                case 127508:
                    return "Battery status";
                case 127744:
                    return "AC Power /Current-Phase A";
                case 127745:
                    return "AC Power /Current-Phase B";
                case 127746:
                    return "AC Power /Current-Phase C";
                case 127747:
                    return "AC Voltage/Frequencey-Phase A";
                case 127748:
                    return "AC Voltage/Frequencey-Phase B";
                case 127749:
                    return "AC Voltage/Frequencey-Phase C";
                case 127750:
                    return "Converter (Inverter/Charger) Status";
                case 127751:
                    return "DC Voltage/Current";
                case 128259:
                    return "Speed; Water Referenced";
                case 128267:
                    return "Water Depth";
                case 129025:
                    return "Position Rapid Update";
                case 129026:
                    return "COG & SOG Rapid Update";
                case 129027:
                    return "Position Delta; High Precision Rapid Update";
                case 129028:
                    return "Altitude Delta; High Precision Rapid Update";
                case 129033:
                    return "Local Time Offset";
                case 129283:
                    return "Cross Track Error";
                case 129291:
                    return "Set & Drift; Rapid Update";
                case 129539:
                    return "GNSS DOPs";
                case 129546:
                    return "GNSS RAIM Settings";
                case 129550:
                    return "GNSS Differental Correction Receiver Interface";
                case 130306:
                    return "Wind Data";
                case 130310:
                    return "Environmental Parameters - DEPRECATED";
                case 130312:
                    return "Temperature - DEPRECATED";
                case 130313:
                    return "Humidity";
                case 130314:
                    return "Actual Pressure";
                case 130315:
                    return "Set Pressure";
                case 130316:
                    return "Temperature; Extended Range";
                case 130560:
                    return "Payload Mass";
                case 130576:
                    return "Trim Tab Status";
                case 130582:
                    return "Entertainment - Zone Volume Status";
                case 130585:
                    return "Entertainment - Bluetooth Source Status";

                // 61184 is single frame through the first block of IsSingleFrame, even though its
                // name is listed among the multi-frame names here.
                case 61184:
                    return "Single Frame Prorietary; Destination Addressable";
                case 65240:
                    return "ISO Commanded Address";
                case 126208:
                    return "Request/Commanand/Acknowledge Group Function";
                case 126464:
                    return "Received/Transmit PGNs Group Function";
                case 126983:
                    return "Alert";
                case 126984:
                    return "Alert Response";
                case 126985:
                    return "Alert Text";
                case 126986:
                    return "Alert Configuration";
                case 126987:
                    return "Alert Threshold";
                case 126988:
                    return "Alert Value";
                case 127233:
                    return "Man overboard notification";
                case 127237:
                    return "Heading track control";
                case 126996:
                    return "Product information";
                case 126998:
                    return "Configuration Information";
                case 127496:
                    return "Trip Fuel Consumption; Vessel";
                case 127497:
                    return "Trip Fuel Consumption; Engine";
                case 127498:
                    return "Engine Parameters; Static";
                case 127503:
                    return "AC Input Status (Deprecated)";
                case 127504:
                    return "AC output Status (Deprecated)";
                case 127506:
                    return "DC Detailed status";
                case 127507:
                    return "Charger status (Deprecated)";
                case 127509:
                    return "Inverter status (Deprecated)";
                case 127510:
                    return "Charger Configuration Status";
                case 127511:
                    return "Inverter Configuration Status";
                case 127512:
                    return "AGS Configuration Status";
                case 127513:
                    return "Battery Configuration Status";
                case 127514:
                    return "AGS Status";
                case 128275:
                    return "Distance Log";
                case 128520:
                    return "Tracked Target Data";
                case 129029:
                    return "GNSS Position Data";
                case 129038:
                    return "AIS Class A Position Report";
                case 129039:
                    return "AIS Class B Position Report";
                case 129040:
                    return "AIS Class B Extended Position Report";
                case 129041:
                    return "AIS Aids to Navigation (AtoN) Report";
                case 129044:
                    return "Datum";
                case 129045:
                    return "User Datum Settings";
                case 129284:
                    return "Navigation Data";
                case 129285:
                    return "Navigation Route/WP information";
                case 129301:
                    return "Time to/from Mark";
                case 129302:
                    return "Bearing and Distance between two Marks";
                case 129538:
                    return "GNSS Control Status";
                case 129540:
                    return "GNSS Sats in View";
                case 129541:
                    return "GPS Almanac Data";
                case 129542:
                    return "GNSS Pseudorange Noise Statistics";
                case 129545:
                    return "GNSS RAIM Output";
                case 129547:
                    return "GNSS Pseudorange Error Statics";
                case 129549:
                    return "DGNSS Corrections";
                case 129551:
                    return "GNSS Differental Correction Receiver Signal";
                case 129556:
                    return "GLONASS Almanac Data";
                case 129792:
                    return "AIS DGNSS Brodcast Binary Message";
                case 129793:
                    return "AIS UTC and Date Report";
                case 129794:
                    return "AIS Class A Static and Voyage Related Data";
                case 129795:
                    return "AIS Addressed Binary Message";
                case 129796:
                    return "AIS Acknowledge";
                case 129797:
                    return "AIS Binary Brodcast Message";
                case 129798:
                    return "AIS SAR Aircraft Position Report";
                case 129799:
                    return "Radio Frequency/Mode/Power";
                case 129800:
                    return "AIS UTC/Date Inquiry";
                case 129801:
                    return "AIS Addressed Safty Related Message";
                case 129802:
                    return "AIS Addressed Safty Related Broadcast Message";
                case 129803:
                    return "AIS Interrogation";
                case 129804:
                    return "AIS Assignment Mode Command";
                case 129805:
                    return "AIS Data Link Management Message";
                case 129806:
                    return "AIS Channel Management";
                case 129807:
                    return "AIS Group Assignment";
                case 129808:
                    return "DSC Call Information";
                case 129809:
                    return "AIS Class B CS Static Data Report; Part A";
                case 129810:
                    return "AIS Class B CS Static Data Report; Part B";
                case 129811:
                    return "AIS Single Slot Binary Message";
                case 129812:
                    return "AIS Multi Slot Binary Message";
                case 129813:
                    return "AIS Long-Range Broadcast Message";
                case 130052:
                    return "Loran-C TD Data";
                case 130053:
                    return "Loran-C Range Data";
                case 130054:
                    return "Loran-C Signal Data";
                case 130060:
                    return "Label";
                case 130061:
                    return "Channel Source Configuration";
                case 130064:
                    return "Route and WP Service - Database List";
                case 130065:
                    return "Route and WP Service - Route List";
                case 130066:
                    return "Route and WP Service - Route/WP-List Attributes";
                case 130067:
                    return "Route and WP Service - Route - WP Name & Position";
                case 130068:
                    return "Route and WP Service - Route - WP Name";
                case 130069:
                    return "Route and WP Service - XTE Limit & Navigation Method";
                case 130070:
                    return "Route and WP Service - WP Comment";
                case 130071:
                    return "Route and WP Service - Route Comment";
                case 130072:
                    return "Route and WP Service - Database Comment";
                case 130073:
                    return "Route and WP Service - Radius of Turn";
                case 130074:
                    return "Route and WP Service - WP List - WP Name & Position";
                case 130320:
                    return "Tide Station Data";
                case 130321:
                    return "Salinity Station Data";
                case 130322:
                    return "Current Station Data";
                case 130323:
                    return "Meteorological Station Data";
                case 130324:
                    return "Moored Buoy Station Data";
                case 130567:
                    return "Watermaker Input Setting and Status";
                case 130569:
                    return "Entertainment - Current File and Status";
                case 130570:
                    return "Entertainment - Library Data File";
                case 130571:
                    return "Entertainment - Library Data Group";
                case 130572:
                    return "Entertainment - Library Data Search";
                case 130573:
                    return "Entertainment - Supported Source Data";
                case 130574:
                    return "Entertainment - Supported Zone Data";
                case 130577:
                    return "Direction Data";
                case 130578:
                    return "Vessel Speed Components";
                case 130580:
                    return "Entertainment - System Configuration Status";
                case 130581:
                    return "Entertainment - Xone Configuration Status";
                case 130583:
                    return "Entertainment - Available Audio EQ Presets";
                case 130584:
                    return "Entertainment - Bluetooth Devices";

                case 126720:
                    return "Proprietary Fast-Packet Destination Addressable";
            }

            // Returned for any number not in the table or the ranges, including valid groups that
            // have no name yet.
            return "Unknown";
        }

        /// <summary>
        /// Extracts the group number from a raw CAN identifier, then uses the same table as the
        /// group-number overload.
        /// </summary>
        public static bool IsSingleFrame(int canId, bool isExtended)
        {
            var id = J1939Id.FromCanId(canId, isExtended);
            return IsSingleFrame(id.Pgn);
        }

        /// <summary>
        /// Registers both assemblies so that group classes marked with ParameterGroup in either one
        /// can be found by number.
        /// </summary>
        public N2kParameterGroupFactory()
        {
            AddAssembly(typeof(J1939Id).Assembly);

            AddAssembly(GetType().Assembly);
        }

        public override bool GetIsSingleFrame(int pgn)
        {
            return IsSingleFrame(pgn);
        }

        public override bool GetIsSingleFrame(int canId, bool isExtended)
        {
            return IsSingleFrame(canId, isExtended);
        }

        public override IIdentifier CreateIdentifier(int canId, bool isExtended)
        {
             return J1939Id.FromCanId(canId, isExtended);
        }
    }
}
