/*
 * Declares integer product codes as constants and turns device name strings into them. Parse
 * matches a name against a fixed set of strings, returns the matching constant and throws when
 * none matches.
 */
namespace EvveTra.Switching.Core
{
    public class ProductCodes
    {
        public const int RMK6 = 1223;
        /// <summary>
        /// Parse has no name that returns this value.
        /// </summary>
        public const int RMK6HackProductCode = 202;
        public const int DCM = 1;
        public const int Connect50 = 16;
        public const int ConnectOne = 18;
        public const int Connect50v2 = 20;
        /// <summary>
        /// This has the same value, 101, as MCU, and using it raises a compiler warning that points
        /// to MCU.
        /// </summary>
        [System.Obsolete("Use MCU instead")]
        public const int MasterModule = 101;
        public const int MCU = 101;
        public const int MCUv2 = 105;
        public const int ProgrammingInterface = 102;
        public const int ProgrammingInterfacev2 = 107;
        public const int MFD = 200;
        /// <summary>
        /// Parse returns Sp12 and Sp8 for the upper-case names "SP12" and "SP8", not for the
        /// constant names.
        /// </summary>
        public const int Sp12 = 4;
        public const int Sp8 = 201;
        public const int ICU = 104;
        public const int G20 = 17;
        public const int LegacySSRSMotorInterface = 19;
        public const int Murex = 48;
        public const int VolvoPentaWSU = 33;
        public const int VolvoPentaWSUv2 = 35;
        public const int ConnectHPR = 34;
        public const int ConnectHPRv2 = 36;

        /// <summary>
        /// A C# string switch matches by exact, case-sensitive text, so "mcu" or " MCU" fall to the
        /// default and throw. A null name matches no case and also throws. For example,
        /// "ConnectHPRv2" returns 36.
        /// </summary>
        public static int Parse(string deviceName)
        {
            switch (deviceName)
            {
                case "RMK6":
                    return RMK6;
                case "DCM":
                    return DCM;
                case "Connect50":
                    return Connect50;
                // All three aliases return 101. Because MasterModule equals MCU, callers cannot
                // tell which alias was parsed.
                case "MCU":
                case "MasterModule":
                case "MCUv1":
                    return MCU;
                case "MCUv2":
                    return MCUv2;
                case "Murex":
                    return Murex;
                case "ProgrammingInterface":
                    return ProgrammingInterface;
                case "ProgrammingInterfacev2":
                    return ProgrammingInterfacev2;
                case "MFD":
                    return MFD;
                case "SP12":
                    return Sp12;
                case "SP8":
                    return Sp8;
                case "ICU":
                    return ICU;
                case "G20":
                    return G20;
                case "LegacySSRSMotorInterface":
                    return LegacySSRSMotorInterface;
                case "ConnectOne":
                    return ConnectOne;
                case "Connect50v2":
                    return Connect50v2;
                case "ConnectHPR":
                    return ConnectHPR;
                case "ConnectHPRv2":
                    return ConnectHPRv2;
                case "VolvoPentaWSU":
                    return VolvoPentaWSU;
                case "VolvoPentaWSUv2":
                    return VolvoPentaWSUv2;
                // Any name not listed ends here, so callers must catch ArgumentException or check
                // names first.
                default:
                    throw new System.ArgumentException("Unkown device name");
            }
        }
    }
}
