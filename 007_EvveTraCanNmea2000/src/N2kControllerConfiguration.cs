using System.Collections.Generic;
using EvveTra.Can.Messaging;
using System;
using EvveTra.Can.J1939;

namespace EvveTra.Can.Nmea2000
{
    /// <summary>
    /// A N2KControllerConfiguration is used to configure the controller to function as a Nmea2000 Controller 
    /// </summary>
    public class N2kControllerConfiguration : J1939ControllerConfiguration
    {
        /// <summary>
        /// Version number of the NMEA 2000 database used. Examples: 2100, 2101, 2102
        /// </summary>
        public int DatabaseVersion { get; set; } = 2101;

        /// <summary>
        /// NMEA model group assigned by NMEA. 
        /// 65535 if general purpose product or if Network Model Group not used
        /// </summary>
        public int ProductCode { get; set; } = ManufacturingCodes.EvveTra;

        /// <summary>
        /// Identification of product. Example: Speed Sensor XYZ
        /// </summary>
        public string ModelId { get; set; } = "EvveTra Software Controller";

        /// <summary>
        /// Version of software used in device. Example: 1.10
        /// </summary>
        public string SoftwareVersion { get; set; } = "1.0";

        /// <summary>
        /// Version of device. Example: Version 1.10
        /// </summary>
        public string ModelVersion { get; set; } = "1.0";

        /// <summary>
        /// Unique serial number for every physical product. Example: 123456
        /// </summary>
        public string ModelSerialCode { get; set; } = "0";

        /// <summary>
        /// Version of conformance certification. Example: 10.
        /// </summary>
        public byte CertificationLevel { get; set; } = 2;

        /// <summary>
        /// Equivalent load of device (1 load unit = 100mA). Example: 50 (500mA)
        /// </summary>
        public byte LoadEquivalency { get; set; } = 50;

        /// <summary>
        /// Free field for arbitrary device installation description, configuration data, or 
        /// comments. Example: Speed sensor on trolling motor
        /// </summary>
        public string InstallationDescription1 { get; set; } = "N/A";

        /// <summary>
        /// Free field for arbitrary device installation description, configuration data, or 
        /// comments. Example: Speed sensor on trolling motor
        /// </summary>
        public string InstallationDescription2 { get; set; } = "N/A";

        /// <summary>
        /// Free field for arbitrary information provided by manufacturer
        /// </summary>
        public string ManufacturerInformation { get; set; } = "N/A";

        /// <summary>
        /// The PGN lists default to the built-in lists below and can be replaced per device.
        /// </summary>
        public N2kControllerConfiguration(IParameterGroupFactory parameterGroupFactory)
            : base(parameterGroupFactory)
        {
        }

        /// <summary>
        /// The PgnReceiveList is used to propagate all PGN's known by the device in responce to a PgnList Request
        /// </summary>
        public Func<IEnumerable<int>> PgnReceiveList { get; set; } = DefaultPgnReceiveList;

        /// <summary>
        /// The PgnTransmitList is used to propagate all PGN's transmitted by the device in responce to a PgnList Request
        /// </summary>
        public Func<IEnumerable<int>> PgnTransmitList { get; set; } = DefaultPgnTransmitList;

        /// <summary>
        /// Returns a new list on every call, so callers may change it without affecting later
        /// requests.
        /// </summary>
        public static IEnumerable<int> DefaultPgnReceiveList()
        {
            return new List<int>()
            {
                126996, // Product Info
                126464, // Transmit PGN list
                126208, // Command Params
                126998, // Configuration Info
                126993, // Heartbeat
                60928,  // Name
                59904,  // IsoRequest
                65240,  // IsoCommanded
                59392,  // ack
                60416,  // tpcm_rts
                60160,  // tpdt
            };
        }

        /// <summary>
        /// Same as the receive list minus 65240, which is only received.
        /// </summary>
        public static IEnumerable<int> DefaultPgnTransmitList()
        {
            return new List<int>()
            {
                126996, // Product Info
                126464, // Transmit PGN list
                126208, // Command Params
                126998, // Configuration Info
                126993, // Heartbeat
                60928,  // Name
                59904,  // IsoRequest
                59392,  // ack
                60416,  // tpcm_rts
                60160,  // tpdt
            };
        }
    }
}
