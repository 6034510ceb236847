/*
 * Defines the CAN constants, status codes and data holders that callers use, plus thin static
 * methods that forward each request to a CanLibDLL entry point. On every call the wrapper picks
 * the member ending in 64 when Environment.Is64BitProcess is true and the one ending in 32
 * otherwise. Most wrappers pass their arguments through unchanged. Several reject negative values
 * with canERR_PARAM before casting signed ints or longs to uint. Others turn native results into
 * managed forms: bus statistics are copied into a canBusStatistics object, error text is decoded
 * as zero-terminated UTF-8, and channel data comes back as a boxed object that typed overloads
 * unbox. Shared state is one static dictionary of notification callbacks keyed by int.
 */
using EvveTra.Can.Kvaser;
using System;
using System.Collections.Generic;
using System.Text;

public static partial class Canlib
{
    /// <summary>
    /// Holds a reference number and a time stamp as two 64-bit values; because it is a struct,
    /// assignment copies it, so editing a copy leaves the original unchanged.
    /// </summary>
    public struct canTRefDevice
    {
        public long referenceNumber { get; set; }
        public long timeStamp { get; set; }
    }

    private const int CANFD_MAX_SIZE = 64;

    /// <summary>
    /// The predefined bit rate codes are negative. canSetBusParams forwards its freq argument as a
    /// signed int without a range check, so canBITRATE_500K reaches the entry point as -2. The
    /// codes are not in speed order: canBITRATE_83K (-8) comes after canBITRATE_50K (-7).
    /// </summary>
    public const int canBITRATE_1M = -1;
    public const int canBITRATE_500K = -2;
    public const int canBITRATE_250K = -3;
    public const int canBITRATE_125K = -4;
    public const int canBITRATE_100K = -5;
    public const int canBITRATE_62K = -6;
    public const int canBITRATE_50K = -7;
    public const int canBITRATE_83K = -8;
    public const int canBITRATE_10K = -9;

    /// <summary>
    /// The CAN FD codes start at -1000, well below the classic codes from -1 to -9, so the two
    /// groups never share a value.
    /// </summary>
    public const int canFD_BITRATE_500K_80P = -1000;
    public const int canFD_BITRATE_1M_80P = -1001;
    public const int canFD_BITRATE_2M_80P = -1002;
    public const int canFD_BITRATE_4M_80P = -1003;
    public const int canFD_BITRATE_8M_60P = -1004;
    /// <summary>
    /// The item codes for canGetChannelData run from 1 to 44 with no gaps.
    /// canCHANNELDATA_CUST_CHANNEL_NAME (39) is declared last, so declaration order is not value
    /// order.
    /// </summary>
    public const int canCHANNELDATA_CHANNEL_CAP = 1;
    public const int canCHANNELDATA_TRANS_CAP = 2;
    public const int canCHANNELDATA_CHANNEL_FLAGS = 3;
    public const int canCHANNELDATA_CARD_TYPE = 4;
    public const int canCHANNELDATA_CARD_NUMBER = 5;
    public const int canCHANNELDATA_CHAN_NO_ON_CARD = 6;
    public const int canCHANNELDATA_CARD_SERIAL_NO = 7;
    public const int canCHANNELDATA_TRANS_SERIAL_NO = 8;
    public const int canCHANNELDATA_CARD_FIRMWARE_REV = 9;
    public const int canCHANNELDATA_CARD_HARDWARE_REV = 10;
    public const int canCHANNELDATA_CARD_UPC_NO = 11;
    public const int canCHANNELDATA_TRANS_UPC_NO = 12;
    public const int canCHANNELDATA_CHANNEL_NAME = 13;
    public const int canCHANNELDATA_DLL_FILE_VERSION = 14;
    public const int canCHANNELDATA_DLL_PRODUCT_VERSION = 15;
    public const int canCHANNELDATA_DLL_FILETYPE = 16;
    public const int canCHANNELDATA_TRANS_TYPE = 17;
    public const int canCHANNELDATA_DEVICE_PHYSICAL_POSITION = 18;
    public const int canCHANNELDATA_UI_NUMBER = 19;
    public const int canCHANNELDATA_TIMESYNC_ENABLED = 20;
    public const int canCHANNELDATA_DRIVER_FILE_VERSION = 21;
    public const int canCHANNELDATA_DRIVER_PRODUCT_VERSION = 22;
    public const int canCHANNELDATA_MFGNAME_UNICODE = 23;
    public const int canCHANNELDATA_MFGNAME_ASCII = 24;
    public const int canCHANNELDATA_DEVDESCR_UNICODE = 25;
    public const int canCHANNELDATA_DEVDESCR_ASCII = 26;
    public const int canCHANNELDATA_DRIVER_NAME = 27;
    public const int canCHANNELDATA_CHANNEL_QUALITY = 28;
    public const int canCHANNELDATA_ROUNDTRIP_TIME = 29;
    public const int canCHANNELDATA_BUS_TYPE = 30;
    public const int canCHANNELDATA_DEVNAME_ASCII = 31;
    public const int canCHANNELDATA_TIME_SINCE_LAST_SEEN = 32;
    public const int canCHANNELDATA_REMOTE_OPERATIONAL_MODE = 33;
    public const int canCHANNELDATA_REMOTE_PROFILE_NAME = 34;
    public const int canCHANNELDATA_REMOTE_HOST_NAME = 35;
    public const int canCHANNELDATA_REMOTE_MAC = 36;
    public const int canCHANNELDATA_MAX_BITRATE = 37;
    public const int canCHANNELDATA_CHANNEL_CAP_MASK = 38;
    public const int canCHANNELDATA_IS_REMOTE = 40;
    public const int canCHANNELDATA_REMOTE_TYPE = 41;
    public const int canCHANNELDATA_LOGGER_TYPE = 42;
    public const int canCHANNELDATA_HW_STATUS = 43;
    public const int canCHANNELDATA_FEATURE_EAN = 44;
    public const int canCHANNELDATA_CUST_CHANNEL_NAME = 39;
    /// <summary>
    /// Each channel flag is a distinct power of two, so a flag word is tested with a bitwise AND; a
    /// value of 6, for example, means canCHANNEL_IS_OPEN plus canCHANNEL_IS_CANFD.
    /// </summary>
    public const int canCHANNEL_IS_EXCLUSIVE = 1;
    public const int canCHANNEL_IS_OPEN = 2;
    public const int canCHANNEL_IS_CANFD = 4;
    public const int canCHANNEL_IS_LIN = 16;
    public const int canCHANNEL_IS_LIN_MASTER = 32;
    public const int canCHANNEL_IS_LIN_SLAVE = 64;
    /// <summary>
    /// These are values for the drivertype argument of canSetBusOutputControl; all are zero or
    /// more, so they pass that method's negative check.
    /// </summary>
    public const int canDRIVER_OFF = 0;
    public const int canDRIVER_SILENT = 1;
    public const int canDRIVER_NORMAL = 4;
    public const int canFILTER_NULL_MASK = 0;
    public const int canFILTER_ACCEPT = 1;
    public const int canFILTER_REJECT = 2;
    public const int canFILTER_SET_CODE_STD = 3;
    public const int canFILTER_SET_MASK_STD = 4;
    public const int canFILTER_SET_CODE_EXT = 5;
    public const int canFILTER_SET_MASK_EXT = 6;
    /// <summary>
    /// Several hardware type names share one value. 54 is both canHWTYPE_MEMORATOR_II and
    /// canHWTYPE_MEMORATOR_PRO, and 58, 62 and 64 are each paired the same way, so a reported type
    /// code cannot be mapped back to a single name.
    /// </summary>
    public const int canHWTYPE_NONE = 0;
    public const int canHWTYPE_VIRTUAL = 1;
    public const int canHWTYPE_LAPCAN = 2;
    public const int canHWTYPE_CANPARI = 3;
    public const int canHWTYPE_PCCAN = 8;
    public const int canHWTYPE_PCICAN = 9;
    public const int canHWTYPE_USBCAN = 11;
    public const int canHWTYPE_PCICAN_II = 40;
    public const int canHWTYPE_USBCAN_II = 42;
    public const int canHWTYPE_SIMULATED = 44;
    public const int canHWTYPE_ACQUISITOR = 46;
    public const int canHWTYPE_LEAF = 48;
    public const int canHWTYPE_PC104_PLUS = 50;
    public const int canHWTYPE_PCICANX_II = 52;
    public const int canHWTYPE_MEMORATOR_II = 54;
    public const int canHWTYPE_MEMORATOR_PRO = 54;
    public const int canHWTYPE_USBCAN_PRO = 56;
    public const int canHWTYPE_IRIS = 58;
    public const int canHWTYPE_BLACKBIRD = 58;
    public const int canHWTYPE_MEMORATOR_LIGHT = 60;
    public const int canHWTYPE_MINIHYDRA = 62;
    public const int canHWTYPE_EAGLE = 62;
    public const int canHWTYPE_BAGEL = 64;
    public const int canHWTYPE_BLACKBIRD_V2 = 64;
    public const int canHWTYPE_MINIPCIE = 66;
    public const int canHWTYPE_USBCAN_KLINE = 68;
    public const int canHWTYPE_ETHERCAN = 70;
    public const int canHWTYPE_USBCAN_LIGHT = 72;
    public const int canHWTYPE_USBCAN_PRO2 = 74;
    public const int canHWTYPE_PCIE_V2 = 76;
    public const int canHWTYPE_MEMORATOR_PRO2 = 78;
    public const int canHWTYPE_LEAF2 = 80;
    public const int canHWTYPE_MEMORATOR_V2 = 82;
    public const int canHWTYPE_CANLINHYBRID = 84;
    public const int canHWTYPE_DINRAIL = 86;
    /// <summary>
    /// The capability bits form two groups: the low group uses 1 to 128 and the high group starts
    /// at 65536, leaving the bits between them unnamed here. A value of 524289, for example, is
    /// canCHANNEL_CAP_CAN_FD plus canCHANNEL_CAP_EXTENDED_CAN.
    /// </summary>
    public const int canCHANNEL_CAP_EXTENDED_CAN = 1;
    public const int canCHANNEL_CAP_BUS_STATISTICS = 2;
    public const int canCHANNEL_CAP_ERROR_COUNTERS = 4;
    public const int canCHANNEL_CAP_RESERVED_2 = 8;
    public const int canCHANNEL_CAP_GENERATE_ERROR = 16;
    public const int canCHANNEL_CAP_GENERATE_OVERLOAD = 32;
    public const int canCHANNEL_CAP_TXREQUEST = 64;
    public const int canCHANNEL_CAP_TXACKNOWLEDGE = 128;
    public const int canCHANNEL_CAP_VIRTUAL = 65536;
    public const int canCHANNEL_CAP_SIMULATED = 131072;
    public const int canCHANNEL_CAP_RESERVED_1 = 262144;
    public const int canCHANNEL_CAP_CAN_FD = 524288;
    public const int canCHANNEL_CAP_CAN_FD_NONISO = 1048576;
    public const int canCHANNEL_CAP_SILENT_MODE = 2097152;
    public const int canCHANNEL_CAP_SINGLE_SHOT = 4194304;
    public const int canCHANNEL_CAP_LOGGER = 8388608;
    public const int canCHANNEL_CAP_REMOTE_ACCESS = 16777216;
    public const int canCHANNEL_CAP_SCRIPT = 33554432;
    public const int canCHANNEL_CAP_LIN_HYBRID = 67108864;
    public const int canCHANNEL_CAP_IO_API = 134217728;
    public const int canCHANNEL_CAP_DIAGNOSTICS = 268435456;
    /// <summary>
    /// The operational modes are plain codes from 1 to 4, not bits, so compare them with equality;
    /// 3 is its own mode, not the combination of 1 and 2.
    /// </summary>
    public const int canCHANNEL_OPMODE_NONE = 1;
    public const int canCHANNEL_OPMODE_INFRASTRUCTURE = 2;
    public const int canCHANNEL_OPMODE_RESERVED = 3;
    public const int canCHANNEL_OPMODE_ADHOC = 4;
    public const int canDRIVER_CAP_HIGHSPEED = 1;
    /// <summary>
    /// The event codes run consecutively from 32000 to 32006 and are plain numbers, unlike the
    /// single-bit canNOTIFY_* selectors.
    /// </summary>
    public const int canEVENT_RX = 32000;
    public const int canEVENT_TX = 32001;
    public const int canEVENT_ERROR = 32002;
    public const int canEVENT_STATUS = 32003;
    public const int canEVENT_ENVVAR = 32004;
    public const int canEVENT_BUSONOFF = 32005;
    public const int canEVENT_REMOVED = 32006;
    /// <summary>
    /// These flags go in the flags argument of canOpenChannel. Each is a distinct bit from 8 to
    /// 2048 and they are combined with |; for example, canOPEN_CAN_FD | canOPEN_ACCEPT_VIRTUAL is
    /// 1056.
    /// </summary>
    public const int canOPEN_EXCLUSIVE = 8;
    public const int canOPEN_REQUIRE_EXTENDED = 16;
    public const int canOPEN_ACCEPT_VIRTUAL = 32;
    public const int canOPEN_OVERRIDE_EXCLUSIVE = 64;
    public const int canOPEN_REQUIRE_INIT_ACCESS = 128;
    public const int canOPEN_NO_INIT_ACCESS = 256;
    public const int canOPEN_ACCEPT_LARGE_DLC = 512;
    public const int canOPEN_CAN_FD = 1024;
    public const int canOPEN_CAN_FD_NONISO = 2048;
    /// <summary>
    /// canMSG_MASK is 0xFF and covers only canMSG_RTR through canMSG_TXRQ. canMSG_DELAY_MSG (256)
    /// and the bits from 16777216 up lie outside it, so masking a flag word with canMSG_MASK drops
    /// them.
    /// </summary>
    public const int canMSG_MASK = 255;
    public const int canMSG_RTR = 1;
    public const int canMSG_STD = 2;
    public const int canMSG_EXT = 4;
    public const int canMSG_WAKEUP = 8;
    public const int canMSG_NERR = 16;
    public const int canMSG_ERROR_FRAME = 32;
    public const int canMSG_TXACK = 64;
    public const int canMSG_TXRQ = 128;
    public const int canMSG_DELAY_MSG = 256;
    public const int canMSG_SINGLE_SHOT = 16777216;
    public const int canMSG_TXNACK = 33554432;
    public const int canMSG_ABL = 67108864;
    /// <summary>
    /// canMSGERR_MASK is 0xFF00, the byte just above canMSG_MASK. The combined codes are ORs of
    /// single bits: canMSGERR_OVERRUN 1536 is 512 | 1024, canMSGERR_BIT 49152 is 16384 | 32768, and
    /// canMSGERR_BUSERR 63488 is the five bits from 2048 through 32768.
    /// </summary>
    public const int canMSGERR_MASK = 65280;
    public const int canMSGERR_HW_OVERRUN = 512;
    public const int canMSGERR_SW_OVERRUN = 1024;
    public const int canMSGERR_STUFF = 2048;
    public const int canMSGERR_FORM = 4096;
    public const int canMSGERR_CRC = 8192;
    public const int canMSGERR_BIT0 = 16384;
    public const int canMSGERR_BIT1 = 32768;
    public const int canMSGERR_OVERRUN = 1536;
    public const int canMSGERR_BIT = 49152;
    public const int canMSGERR_BUSERR = 63488;
    /// <summary>
    /// canFDMSG_MASK is 0xFF0000 and contains the three CAN FD bits 65536, 131072 and 262144. These
    /// numbers equal canCHANNEL_CAP_VIRTUAL, canCHANNEL_CAP_SIMULATED and
    /// canCHANNEL_CAP_RESERVED_1, so their meaning depends on which word is being tested.
    /// </summary>
    public const int canFDMSG_MASK = 16711680;
    public const int canFDMSG_FDF = 65536;
    public const int canFDMSG_BRS = 131072;
    public const int canFDMSG_ESI = 262144;
    /// <summary>
    /// These are status bits for the flags returned by canReadStatus. canSTAT_OVERRUN 1536 is
    /// canSTAT_HW_OVERRUN | canSTAT_SW_OVERRUN, so an AND against it matches either kind of
    /// overrun.
    /// </summary>
    public const int canSTAT_ERROR_PASSIVE = 1;
    public const int canSTAT_BUS_OFF = 2;
    public const int canSTAT_ERROR_WARNING = 4;
    public const int canSTAT_ERROR_ACTIVE = 8;
    public const int canSTAT_TX_PENDING = 16;
    public const int canSTAT_RX_PENDING = 32;
    public const int canSTAT_RESERVED_1 = 64;
    public const int canSTAT_TXERR = 128;
    public const int canSTAT_RXERR = 256;
    public const int canSTAT_HW_OVERRUN = 512;
    public const int canSTAT_SW_OVERRUN = 1024;
    public const int canSTAT_OVERRUN = 1536;
    /// <summary>
    /// The IOCTL codes are plain numbers, not bits. canIOCTL_SET_BRLIMIT (43) is declared before 41
    /// and 42, so look values up by name rather than by position in the list.
    /// </summary>
    public const int canIOCTL_PREFER_EXT = 1;
    public const int canIOCTL_PREFER_STD = 2;
    public const int canIOCTL_CLEAR_ERROR_COUNTERS = 5;
    public const int canIOCTL_SET_TIMER_SCALE = 6;
    public const int canIOCTL_SET_TXACK = 7;
    public const int canIOCTL_GET_RX_BUFFER_LEVEL = 8;
    public const int canIOCTL_GET_TX_BUFFER_LEVEL = 9;
    public const int canIOCTL_FLUSH_RX_BUFFER = 10;
    public const int canIOCTL_FLUSH_TX_BUFFER = 11;
    public const int canIOCTL_GET_TIMER_SCALE = 12;
    public const int canIOCTL_SET_TXRQ = 13;
    public const int canIOCTL_GET_EVENTHANDLE = 14;
    public const int canIOCTL_SET_BYPASS_MODE = 15;
    public const int canIOCTL_SET_WAKEUP = 16;
    public const int canIOCTL_GET_DRIVERHANDLE = 17;
    public const int canIOCTL_MAP_RXQUEUE = 18;
    public const int canIOCTL_GET_WAKEUP = 19;
    public const int canIOCTL_SET_REPORT_ACCESS_ERRORS = 20;
    public const int canIOCTL_GET_REPORT_ACCESS_ERRORS = 21;
    public const int canIOCTL_CONNECT_TO_VIRTUAL_BUS = 22;
    public const int canIOCTL_DISCONNECT_FROM_VIRTUAL_BUS = 23;
    public const int canIOCTL_SET_USER_IOPORT = 24;
    public const int canIOCTL_GET_USER_IOPORT = 25;
    public const int canIOCTL_SET_BUFFER_WRAPAROUND_MODE = 26;
    public const int canIOCTL_SET_RX_QUEUE_SIZE = 27;
    public const int canIOCTL_SET_USB_THROTTLE = 28;
    public const int canIOCTL_GET_USB_THROTTLE = 29;
    public const int canIOCTL_SET_BUSON_TIME_AUTO_RESET = 30;
    public const int canIOCTL_GET_TXACK = 31;
    public const int canIOCTL_SET_LOCAL_TXECHO = 32;
    public const int canIOCTL_SET_ERROR_FRAMES_REPORTING = 33;
    public const int canIOCTL_GET_CHANNEL_QUALITY = 34;
    public const int canIOCTL_GET_ROUNDTRIP_TIME = 35;
    public const int canIOCTL_GET_BUS_TYPE = 36;
    public const int canIOCTL_GET_DEVNAME_ASCII = 37;
    public const int canIOCTL_GET_TIME_SINCE_LAST_SEEN = 38;
    public const int canIOCTL_GET_TREF_LIST = 39;
    public const int canIOCTL_TX_INTERVAL = 40;
    public const int canIOCTL_SET_BRLIMIT = 43;
    public const int canIOCTL_SET_THROTTLE_SCALED = 41;
    public const int canIOCTL_GET_THROTTLE_SCALED = 42;
    public const int canIOCTL_RESET_OVERRUN_COUNT = 44;
    public const int canIOCTL_LIN_MODE = 45;
    /// <summary>
    /// The notification selectors are single bits from 1 to 64 and can be OR-ed, so canNOTIFY_RX |
    /// canNOTIFY_ERROR is 5; canNOTIFY_NONE is 0 and selects nothing.
    /// </summary>
    public const int canNOTIFY_NONE = 0;
    public const int canNOTIFY_RX = 1;
    public const int canNOTIFY_TX = 2;
    public const int canNOTIFY_ERROR = 4;
    public const int canNOTIFY_STATUS = 8;
    public const int canNOTIFY_ENVVAR = 16;
    public const int canNOTIFY_BUSONOFF = 32;
    public const int canNOTIFY_REMOVED = 64;
    /// <summary>
    /// The two canOBJBUF_TYPE_* codes and canOBJBUF_AUTO_RESPONSE_RTR_ONLY are separate groups, so
    /// the shared value 1 means different things depending on where it is used.
    /// </summary>
    public const int canOBJBUF_TYPE_AUTO_RESPONSE = 1;
    public const int canOBJBUF_TYPE_PERIODIC_TX = 2;
    public const int canOBJBUF_AUTO_RESPONSE_RTR_ONLY = 1;
    /// <summary>
    /// The line mode codes skip 1 to 3 and then run consecutively from 4 to 16.
    /// </summary>
    public const int canTRANSCEIVER_LINEMODE_NA = 0;
    public const int canTRANSCEIVER_LINEMODE_SWC_SLEEP = 4;
    public const int canTRANSCEIVER_LINEMODE_SWC_NORMAL = 5;
    public const int canTRANSCEIVER_LINEMODE_SWC_FAST = 6;
    public const int canTRANSCEIVER_LINEMODE_SWC_WAKEUP = 7;
    public const int canTRANSCEIVER_LINEMODE_SLEEP = 8;
    public const int canTRANSCEIVER_LINEMODE_NORMAL = 9;
    public const int canTRANSCEIVER_LINEMODE_STDBY = 10;
    public const int canTRANSCEIVER_LINEMODE_TT_CAN_H = 11;
    public const int canTRANSCEIVER_LINEMODE_TT_CAN_L = 12;
    public const int canTRANSCEIVER_LINEMODE_OEM1 = 13;
    public const int canTRANSCEIVER_LINEMODE_OEM2 = 14;
    public const int canTRANSCEIVER_LINEMODE_OEM3 = 15;
    public const int canTRANSCEIVER_LINEMODE_OEM4 = 16;
    public const int canTRANSCEIVER_RESNET_NA = 0;
    public const int canTRANSCEIVER_RESNET_MASTER = 1;
    public const int canTRANSCEIVER_RESNET_MASTER_STBY = 2;
    public const int canTRANSCEIVER_RESNET_SLAVE = 3;
    /// <summary>
    /// The transceiver type codes run consecutively from 0 to 20, then take 22 and 24, then form an
    /// even-numbered group from 64 to 72.
    /// </summary>
    public const int canTRANSCEIVER_TYPE_UNKNOWN = 0;
    public const int canTRANSCEIVER_TYPE_251 = 1;
    public const int canTRANSCEIVER_TYPE_252 = 2;
    public const int canTRANSCEIVER_TYPE_DNOPTO = 3;
    public const int canTRANSCEIVER_TYPE_W210 = 4;
    public const int canTRANSCEIVER_TYPE_SWC_PROTO = 5;
    public const int canTRANSCEIVER_TYPE_SWC = 6;
    public const int canTRANSCEIVER_TYPE_EVA = 7;
    public const int canTRANSCEIVER_TYPE_FIBER = 8;
    public const int canTRANSCEIVER_TYPE_K251 = 9;
    public const int canTRANSCEIVER_TYPE_K = 10;
    public const int canTRANSCEIVER_TYPE_1054_OPTO = 11;
    public const int canTRANSCEIVER_TYPE_SWC_OPTO = 12;
    public const int canTRANSCEIVER_TYPE_TT = 13;
    public const int canTRANSCEIVER_TYPE_1050 = 14;
    public const int canTRANSCEIVER_TYPE_1050_OPTO = 15;
    public const int canTRANSCEIVER_TYPE_1041 = 16;
    public const int canTRANSCEIVER_TYPE_1041_OPTO = 17;
    public const int canTRANSCEIVER_TYPE_RS485 = 18;
    public const int canTRANSCEIVER_TYPE_LIN = 19;
    public const int canTRANSCEIVER_TYPE_KONE = 20;
    public const int canTRANSCEIVER_TYPE_CANFD = 22;
    public const int canTRANSCEIVER_TYPE_CANFD_LIN = 24;
    public const int canTRANSCEIVER_TYPE_LINX_LIN = 64;
    public const int canTRANSCEIVER_TYPE_LINX_J1708 = 66;
    public const int canTRANSCEIVER_TYPE_LINX_K = 68;
    public const int canTRANSCEIVER_TYPE_LINX_SWC = 70;
    public const int canTRANSCEIVER_TYPE_LINX_LS = 72;
    public const int canTXEDATA_FILE_VERSION = 1;
    public const int canTXEDATA_COMPILER_VERSION = 2;
    public const int canTXEDATA_DATE = 3;
    public const int canTXEDATA_DESCRIPTION = 4;
    public const int canTXEDATA_SOURCE = 5;
    public const int canTXEDATA_SIZE_OF_CODE = 6;
    public const int canTXEDATA_IS_ENCRYPTED = 7;
    /// <summary>
    /// canVERSION_DONT_ACCEPT_* are bit flags (1 and 2), while the canVERSION_CANLIB32_* values
    /// after them are plain codes from 0 to 3; the two groups reuse 1 and 2 with different
    /// meanings.
    /// </summary>
    public const int canVERSION_DONT_ACCEPT_LATER = 1;
    public const int canVERSION_DONT_ACCEPT_BETAS = 2;
    public const int canVERSION_CANLIB32_VERSION = 0;
    public const int canVERSION_CANLIB32_PRODVER = 1;
    public const int canVERSION_CANLIB32_PRODVER32 = 2;
    public const int canVERSION_CANLIB32_BETA = 3;

    /// <summary>
    /// This is the managed copy of bus counters that canGetBusStatistics fills field by field. As a
    /// class it is shared by reference, so every holder of the same instance sees a later change.
    /// </summary>
    public class canBusStatistics
    {
        public int stdData;

        public int stdRemote;

        public int extData;

        public int extRemote;

        public int errFrame;

        public int busLoad;

        public int overruns;
    }

    public class canUserIoPortData
    {
        public int portNo;
        public int portValue;
    }

    /// <summary>
    /// Four counts stored as int properties; as a struct, its default value has all four at zero.
    /// </summary>
    public struct kvTimeDomainData
    {
        public int nMagiSyncGroups { get; set; }
        public int nMagiSyncedMembers { get; set; }
        public int nNonMagiSyncCards { get; set; }
        public int nNonMagiSyncedMembers { get; set; }
    }

    /// <summary>
    /// Four version parts that convert implicitly to int[], so the struct can be passed wherever an
    /// int array is expected.
    /// </summary>
    public struct canChannelDataVersion
    {
        public int Version1 { get; set; }
        public int Version2 { get; set; }
        public int Version3 { get; set; }
        public int Version4 { get; set; }

        /// <summary>
        /// Each conversion builds a new four-element array in Version1 to Version4 order, such as
        /// {1, 2, 3, 4}; writing into that array does not change the struct.
        /// </summary>
        public static implicit operator int[] (canChannelDataVersion dataVersion)
        {
            return new int[] { dataVersion.Version1, dataVersion.Version2, dataVersion.Version3, dataVersion.Version4 };
        }
    }
    /// <summary>
    /// Six status values that convert implicitly to int[] in the same way as canChannelDataVersion.
    /// </summary>
    public struct canChannelDataHwStatus
    {
        public int HwStatus1 { get; set; }
        public int HwStatus2 { get; set; }
        public int HwStatus3 { get; set; }
        public int HwStatus4 { get; set; }
        public int HwStatus5 { get; set; }
        public int HwStatus6 { get; set; }

        /// <summary>
        /// Each conversion builds a new six-element array in HwStatus1 to HwStatus6 order, so later
        /// edits to the array do not reach the struct.
        /// </summary>
        public static implicit operator int[] (canChannelDataHwStatus status)
        {
            return new int[] { status.HwStatus1, status.HwStatus2, status.HwStatus3, status.HwStatus4, status.HwStatus5, status.HwStatus6 };
        }
    }
    public struct kvClockInfo
    {
        public int version { get; set; }
        public int numerator { get; set; }
        public int denominator { get; set; }
        public int power_of_ten { get; set; }
        public int accuracy_ppm { get; set; }
    }

    public struct kvBusParamLimits
    {
        public int version { get; set; }
        public int brp_size { get; set; }
        public int seg1_size { get; set; }
        public int seg2_size { get; set; }
        public int sjw_size { get; set; }
    }

    /// <summary>
    /// Holds six timing values with no validation; the constructor and SetValues assign the same
    /// six properties in the same way.
    /// </summary>
    public struct kvBusParamsTq
    {
        public int tq { get; set; }
        public int phase1 { get; set; }
        public int phase2 { get; set; }
        public int sjw { get; set; }
        public int prop { get; set; }
        public int prescaler { get; set; }

        public kvBusParamsTq(int tq, int phase1, int phase2, int sjw, int prop, int prescaler)
        {
            this.tq = tq;
            this.phase1 = phase1;
            this.phase2 = phase2;
            this.sjw = sjw;
            this.prop = prop;
            this.prescaler = prescaler;
        }

        /// <summary>
        /// Changes this struct in place. Called on a copy, such as a value read from a property or
        /// a readonly field, it changes only that copy and the stored value keeps its old numbers.
        /// </summary>
        public void SetValues(int tq, int phase1, int phase2, int sjw, int prop, int prescaler)
        {
            this.tq = tq;
            this.phase1 = phase1;
            this.phase2 = phase2;
            this.sjw = sjw;
            this.prop = prop;
            this.prescaler = prescaler;
        }
    }

    /// <summary>
    /// canOK is 0 and every other member is negative, from -1 to -49, so any negative result is a
    /// failure; canGetErrorText treats any status other than 0 as an error.
    /// </summary>
    public enum canStatus
    {
        canOK = 0,
        canERR_PARAM = -1,
        canERR_NOMSG = -2,
        canERR_NOTFOUND = -3,
        canERR_NOMEM = -4,
        canERR_NOCHANNELS = -5,
        canERR_INTERRUPTED = -6,
        canERR_TIMEOUT = -7,
        canERR_NOTINITIALIZED = -8,
        canERR_NOHANDLES = -9,
        canERR_INVHANDLE = -10,
        canERR_INIFILE = -11,
        canERR_DRIVER = -12,
        canERR_TXBUFOFL = -13,
        canERR_RESERVED_1 = -14,
        canERR_HARDWARE = -15,
        canERR_DYNALOAD = -16,
        canERR_DYNALIB = -17,
        canERR_DYNAINIT = -18,
        canERR_NOT_SUPPORTED = -19,
        canERR_RESERVED_5 = -20,
        canERR_RESERVED_6 = -21,
        canERR_RESERVED_2 = -22,
        canERR_DRIVERLOAD = -23,
        canERR_DRIVERFAILED = -24,
        canERR_NOCONFIGMGR = -25,
        canERR_NOCARD = -26,
        canERR_RESERVED_7 = -27,
        canERR_REGISTRY = -28,
        canERR_LICENSE = -29,
        canERR_INTERNAL = -30,
        canERR_NO_ACCESS = -31,
        canERR_NOT_IMPLEMENTED = -32,
        canERR_DEVICE_FILE = -33,
        canERR_HOST_FILE = -34,
        canERR_DISK = -35,
        canERR_CRC = -36,
        canERR_CONFIG = -37,
        canERR_MEMO_FAIL = -38,
        canERR_SCRIPT_FAIL = -39,
        canERR_SCRIPT_WRONG_VERSION = -40,
        canERR_SCRIPT_TXE_CONTAINER_VERSION = -41,
        canERR_SCRIPT_TXE_CONTAINER_FORMAT = -42,
        canERR_BUFFER_TOO_SMALL = -43,
        canERR_IO_WRONG_PIN_TYPE = -44,
        canERR_IO_NOT_CONFIRMED = -45,
        canERR_IO_CONFIG_CHANGED = -46,
        canERR_IO_PENDING = -47,
        canERR_IO_NO_VALID_CONFIG = -48,
        canERR__RESERVED = -49
    }
    /// <summary>
    /// The bus type codes 0 to 9 and the bus type group codes 1 to 4 overlap. A value of 3, for
    /// example, means USB or the remote group depending on which query produced it.
    /// </summary>
    public const int kvBUSTYPE_NONE = 0;
    public const int kvBUSTYPE_PCI = 1;
    public const int kvBUSTYPE_PCMCIA = 2;
    public const int kvBUSTYPE_USB = 3;
    public const int kvBUSTYPE_WLAN = 4;
    public const int kvBUSTYPE_PCI_EXPRESS = 5;
    public const int kvBUSTYPE_ISA = 6;
    public const int kvBUSTYPE_VIRTUAL = 7;
    public const int kvBUSTYPE_PC104_PLUS = 8;
    public const int kvBUSTYPE_LAN = 9;
    public const int kvBUSTYPE_GROUP_VIRTUAL = 1;
    public const int kvBUSTYPE_GROUP_LOCAL = 2;
    public const int kvBUSTYPE_GROUP_REMOTE = 3;
    public const int kvBUSTYPE_GROUP_INTERNAL = 4;
    public const int kvDEVICE_MODE_INTERFACE = 0;
    public const int kvDEVICE_MODE_LOGGER = 1;
    public const int kvENVVAR_TYPE_INT = 1;
    public const int kvENVVAR_TYPE_FLOAT = 2;
    public const int kvENVVAR_TYPE_STRING = 3;
    public const int kvEVENT_TYPE_KEY = 1;
    /// <summary>
    /// After the two all-LED codes the actions follow a fixed pattern: LED n on is 2n + 2 and LED n
    /// off is 2n + 3. So LED 5 on is 12 and LED 11 off is 25.
    /// </summary>
    public const int kvLED_ACTION_ALL_LEDS_ON = 0;
    public const int kvLED_ACTION_ALL_LEDS_OFF = 1;
    public const int kvLED_ACTION_LED_0_ON = 2;
    public const int kvLED_ACTION_LED_0_OFF = 3;
    public const int kvLED_ACTION_LED_1_ON = 4;
    public const int kvLED_ACTION_LED_1_OFF = 5;
    public const int kvLED_ACTION_LED_2_ON = 6;
    public const int kvLED_ACTION_LED_2_OFF = 7;
    public const int kvLED_ACTION_LED_3_ON = 8;
    public const int kvLED_ACTION_LED_3_OFF = 9;
    public const int kvLED_ACTION_LED_4_ON = 10;
    public const int kvLED_ACTION_LED_4_OFF = 11;
    public const int kvLED_ACTION_LED_5_ON = 12;
    public const int kvLED_ACTION_LED_5_OFF = 13;
    public const int kvLED_ACTION_LED_6_ON = 14;
    public const int kvLED_ACTION_LED_6_OFF = 15;
    public const int kvLED_ACTION_LED_7_ON = 16;
    public const int kvLED_ACTION_LED_7_OFF = 17;
    public const int kvLED_ACTION_LED_8_ON = 18;
    public const int kvLED_ACTION_LED_8_OFF = 19;
    public const int kvLED_ACTION_LED_9_ON = 20;
    public const int kvLED_ACTION_LED_9_OFF = 21;
    public const int kvLED_ACTION_LED_10_ON = 22;
    public const int kvLED_ACTION_LED_10_OFF = 23;
    public const int kvLED_ACTION_LED_11_ON = 24;
    public const int kvLED_ACTION_LED_11_OFF = 25;
    public const int kvSCRIPT_STOP_NORMAL = 0;
    public const int kvSCRIPT_STOP_FORCED = -9;
    public const int kvSCRIPT_REQUEST_TEXT_UNSUBSCRIBE = 1;
    public const int kvSCRIPT_REQUEST_TEXT_SUBSCRIBE = 2;
    public const int kvSCRIPT_REQUEST_TEXT_ALL_SLOTS = 255;
    public const int kvSCRIPT_STATUS_LOADED = 1;
    public const int kvSCRIPT_STATUS_RUNNING = 2;

    /// <summary>
    /// These are the shared shapes of the 32-bit and 64-bit channel or handle data queries: a
    /// channel number or handle, an item code, a buffer address, and the buffer size as uint or
    /// ulong.
    /// </summary>
    private delegate canStatus CanGetChannelOrHandleDataDelegate32(int channelOrHandle, int item, IntPtr buffer, uint bufsize);
    private delegate canStatus CanGetChannelOrHandleDataDelegate64(int channelOrHandle, int item, IntPtr buffer, ulong bufsize);
    /// <summary>
    /// Static and created once with the class, so a single map from int keys to callbacks is shared
    /// by every caller in the process; a Dictionary holds at most one callback per key.
    /// </summary>
    private static Dictionary<int, kvCallbackDelegate> NotifyCallbacks = new Dictionary<int, kvCallbackDelegate>();
    /// <summary>
    /// canINVALID_HANDLE is -1, the same number as canStatus.canERR_PARAM, so an int of -1 from
    /// canOpenChannel equals both once cast.
    /// </summary>
    public const int canINVALID_HANDLE = -1;
    private const int WM_USER = 1024;
    public const int WM__CANLIB = 17378;

    /// <summary>
    /// Forwards the handle unchanged. Process bitness is checked on every call to choose the 64 or
    /// 32 entry point, and the wrappers below follow the same pattern.
    /// </summary>
    public static canStatus canBusOff(int handle)
    {
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canBusOff64(handle);
        }
        return CanLibDLL.canBusOff32(handle);
    }

    public static canStatus canBusOn(int handle)
    {
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canBusOn64(handle);
        }
        return CanLibDLL.canBusOn32(handle);
    }

    public static canStatus canClose(int handle)
    {
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canClose64(handle);
        }
        return CanLibDLL.canClose32(handle);
    }

    /// <summary>
    /// stat is assigned before the native call, so callers always get an object, even when status
    /// reports failure. In that case its counters hold whatever the native struct contains, which
    /// is zero unless the call wrote to it.
    /// </summary>
    public static unsafe canStatus canGetBusStatistics(int hnd, out canBusStatistics stat)
    {
        stat = new canBusStatistics();
        CanLibDLL.canBusStatistics nativeStatistics;
        // The native struct is a local value on the stack, so taking its address with & needs no
        // fixed block. sizeof gives the byte count the entry point is told it may fill.
        nativeStatistics = new CanLibDLL.canBusStatistics();
        // Both branches overwrite this initial canERR_NOMSG, so it is never returned.
        canStatus status = canStatus.canERR_NOMSG;
        if (Environment.Is64BitProcess)
        {
            status = CanLibDLL.canGetBusStatistics64(hnd, ((IntPtr)(&nativeStatistics)), (ulong)sizeof(CanLibDLL.canBusStatistics));
        }
        else
        {
            status = CanLibDLL.canGetBusStatistics32(hnd, ((IntPtr)(&nativeStatistics)), (uint)sizeof(CanLibDLL.canBusStatistics));
        }
        // The fields are copied one by one because the native struct and canBusStatistics are
        // different types; a counter added to one must also be copied here.
        stat.stdData = nativeStatistics.stdData;
        stat.stdRemote = nativeStatistics.stdRemote;
        stat.extData = nativeStatistics.extData;
        stat.extRemote = nativeStatistics.extRemote;
        stat.errFrame = nativeStatistics.errFrame;
        stat.busLoad = nativeStatistics.busLoad;
        stat.overruns = nativeStatistics.overruns;
        return status;
    }

    public static canStatus canGetErrorText(canStatus err, out string buf_str)
    {

        // The buffer is CanLibDLL.MAX_STRING_SIZE32 bytes in both branches, and the 64-bit call is
        // also given its length as uint.
        var errorTextBytes = new byte[CanLibDLL.MAX_STRING_SIZE32];
        canStatus status = canStatus.canOK;
        if (Environment.Is64BitProcess)
        {
            status = CanLibDLL.canGetErrorText64(err, errorTextBytes, (uint)errorTextBytes.Length);
        }
        else
        {
            status = CanLibDLL.canGetErrorText32(err, errorTextBytes, (uint)errorTextBytes.Length);
        }
        // Only canOK (0) yields text; any other status leaves buf_str null. The text is cut at the
        // first zero byte, so the bytes 0x41, 0x42, 0 decode to "AB".
        buf_str = ((status != 0) ? null : GetUTF8String(errorTextBytes));
        return status;
    }

    /// <summary>
    /// Returns whatever boxed value the shared data routine produces for the item; the uint and
    /// long overloads below unbox it.
    /// </summary>
    public static canStatus canGetChannelData(int channel, int item, out object buffer)
    {
        if (Environment.Is64BitProcess)
        {
            return canGetChannelOrHandleData64(CanLibDLL.canGetChannelData64, channel, item, out buffer);
        }
        return canGetChannelOrHandleData32(CanLibDLL.canGetChannelData32, channel, item, out buffer);
    }

    public static canStatus canGetNumberOfChannels(out int channelCount)
    {
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canGetNumberOfChannels64(out channelCount);
        }
        return CanLibDLL.canGetNumberOfChannels32(out channelCount);
    }

    /// <summary>
    /// itemCode is cast to uint, so in an unchecked context a negative code such as -1 reaches the
    /// entry point as 4294967295. The result is then cast to int.
    /// </summary>
    public static int canGetVersionEx(int itemCode)
    {
        if (Environment.Is64BitProcess)
        {
            return (int)CanLibDLL.canGetVersionEx64((uint)itemCode);
        }
        return (int)CanLibDLL.canGetVersionEx32((uint)itemCode);
    }

    /// <summary>
    /// Returns nothing, so no result from the initialization entry point reaches the caller.
    /// </summary>
    public static void canInitializeLibrary()
    {
        if (Environment.Is64BitProcess)
        {
            CanLibDLL.canInitializeLibrary64();
        }
        else
        {
            CanLibDLL.canInitializeLibrary32();
        }
    }

    /// <summary>
    /// Only the out argument of the chosen entry point sets channelCount; no status is returned.
    /// </summary>
    public static void canEnumHardwareEx(out int channelCount)
    {
        if (Environment.Is64BitProcess)
        {
            CanLibDLL.canEnumHardwareEx64(out channelCount);
        }
        else
        {
            CanLibDLL.canEnumHardwareEx32(out channelCount);
        }
    }

    /// <summary>
    /// Returns the int from the chosen entry point unchanged, without mapping it to canStatus.
    /// </summary>
    public static int canOpenChannel(int channel, int flags)
    {
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canOpenChannel64(channel, flags);
        }
        return CanLibDLL.canOpenChannel32(channel, flags);
    }

    /// <summary>
    /// A negative timeout is rejected with canERR_PARAM before any call. Larger values are cast to
    /// uint, which in an unchecked context keeps only the low 32 bits, so 4294967297 becomes 1.
    /// </summary>
    public static canStatus canReadSync(int handle, long timeout)
    {
        if (timeout < 0)
        {
            return canStatus.canERR_PARAM;
        }
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canReadSync64(handle, (uint)timeout);
        }
        return CanLibDLL.canReadSync32(handle, (uint)timeout);
    }

    public static canStatus canReadStatus(int handle, out long flags)
    {
        uint rawFlags = 0u;
        // rawFlags starts at zero, so flags is 0 if the native call leaves it untouched.
        canStatus status = ((!Environment.Is64BitProcess) ? CanLibDLL.canReadStatus32(handle, out rawFlags) : CanLibDLL.canReadStatus64(handle, out rawFlags));
        // Widening uint to long keeps every flag value non-negative: a raw 2147483648 stays
        // 2147483648 instead of turning negative.
        flags = rawFlags;
        return status;
    }

    public static canStatus canRequestBusStatistics(int hnd)
    {
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canRequestBusStatistics64(hnd);
        }
        return CanLibDLL.canRequestBusStatistics32(hnd);
    }

    public static canStatus canRequestChipStatus(int hnd)
    {
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canRequestChipStatus64(hnd);
        }
        return CanLibDLL.canRequestChipStatus32(hnd);
    }

    /// <summary>
    /// drivertype must be zero or more, as the canDRIVER_* codes 0, 1 and 4 are; a negative value
    /// returns canERR_PARAM without calling the entry point.
    /// </summary>
    public static canStatus canSetBusOutputControl(int handle, int drivertype)
    {
        if (drivertype < 0)
        {
            return canStatus.canERR_PARAM;
        }
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canSetBusOutputControl64(handle, (uint)drivertype);
        }
        return CanLibDLL.canSetBusOutputControl32(handle, (uint)drivertype);
    }

    /// <summary>
    /// tseg1, tseg2, sjw and noSamp must be non-negative before their uint casts. freq stays a
    /// signed int, so negative bit rate codes such as canBITRATE_1M (-1) get through. The last
    /// argument passed is always 0.
    /// </summary>
    public static canStatus canSetBusParams(int handle, int freq, int tseg1, int tseg2, int sjw, int noSamp)
    {
        if (tseg1 < 0 || tseg2 < 0 || sjw < 0 || noSamp < 0)
        {
            return canStatus.canERR_PARAM;
        }
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canSetBusParams64(handle, freq, (uint)tseg1, (uint)tseg2, (uint)sjw, (uint)noSamp, 0u);
        }
        return CanLibDLL.canSetBusParams32(handle, freq, (uint)tseg1, (uint)tseg2, (uint)sjw, (uint)noSamp, 0u);
    }

    /// <summary>
    /// A negative dlc returns canERR_PARAM before msg is used. Otherwise dlc is passed on as given,
    /// so the caller must keep it within what msg holds.
    /// </summary>
    public static unsafe canStatus canWrite(int handle, int id, byte[] msg, int dlc, int flag)
    {
        if (dlc < 0)
        {
            return canStatus.canERR_PARAM;
        }
        canStatus status;
        // fixed pins msg so the garbage collector cannot move it while the entry point reads
        // through msgPtr; a null or empty array yields a null pointer.
        fixed (byte* msgPtr = msg)
        {
            // flag is cast to uint bit for bit, so OR-ed flags such as canMSG_EXT | canFDMSG_FDF
            // (65540) arrive unchanged.
            status = ((!Environment.Is64BitProcess) ? CanLibDLL.canWrite32(handle, id, (IntPtr)msgPtr, (uint)dlc, (uint)flag) : CanLibDLL.canWrite64(handle, id, (IntPtr)msgPtr, (uint)dlc, (uint)flag));
        }
        return status;
    }

    /// <summary>
    /// Uses the same timeout rule as canReadSync: a negative value returns canERR_PARAM and
    /// anything else is cast to uint.
    /// </summary>
    public static canStatus canWriteSync(int handle, long timeout)
    {
        if (timeout < 0)
        {
            return canStatus.canERR_PARAM;
        }
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canWriteSync64(handle, (uint)timeout);
        }
        return CanLibDLL.canWriteSync32(handle, (uint)timeout);
    }

    public static canStatus canUnloadLibrary()
    {
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.canUnloadLibrary64();
        }
        return CanLibDLL.canUnloadLibrary32();
    }

    /// <summary>
    /// Decodes the bytes before the first zero, or the whole array if there is none; {0x41, 0x42,
    /// 0, 0x43} gives "AB". A null array makes Array.IndexOf throw ArgumentNullException.
    /// </summary>
    private static string GetUTF8String(byte[] bytes)
    {
        int zeroIndex = Array.IndexOf(bytes, (byte)0);
        return System.Text.Encoding.UTF8.GetString(bytes, 0, (zeroIndex == -1) ? bytes.Length : zeroIndex);
    }

    /// <summary>
    /// The 64 in the method name is part of its name; the trailing 64 or 32 on the CanLibDLL member
    /// is what the bitness check chooses. time is a long in both cases.
    /// </summary>
    public static canStatus kvReadTimer64(int hnd, out long time)
    {
        if (Environment.Is64BitProcess)
        {
            return CanLibDLL.kvReadTimer6464(hnd, out time);
        }
        return CanLibDLL.kvReadTimer6432(hnd, out time);
    }

    /// <summary>
    /// The cast is an unbox and succeeds only when buffer holds a boxed uint; a null or other boxed
    /// type throws before result is returned, so this overload suits only items whose data is a
    /// uint.
    /// </summary>
    public static canStatus canGetChannelData(int channel, int item, out uint data)
    {
        canStatus result = canGetChannelData(channel, item, out object buffer);
        data = (uint)buffer;
        return result;
    }

    /// <summary>
    /// Works like the uint overload but unboxes to long, which needs a boxed long exactly; a boxed
    /// int or uint throws InvalidCastException instead of widening.
    /// </summary>
    public static canStatus canGetChannelData(int channel, int item, out long data)
    {
        canStatus result = canGetChannelData(channel, item, out object buffer);
        data = (long)buffer;
        return result;
    }

    /// <summary>
    /// Shape of the callbacks stored in NotifyCallbacks: a handle, a context pointer and an int
    /// event code.
    /// </summary>
    public delegate void kvCallbackDelegate(int handle, IntPtr context, int notifyEvent);
    /// <summary>
    /// Each code is set explicitly, so the values have gaps (3, 12 and 13 are unused); kvIOSetInfo
    /// below reuses 8 to 11 for the members with the same names.
    /// </summary>
    public enum kvIOGetInfo
    {
        MODULE_TYPE = 1,
        DIRECTION = 2,
        PIN_TYPE = 4,
        NUMBER_OF_BITS = 5,
        RANGE_MIN = 6,
        RANGE_MAX = 7,
        DI_LOW_HIGH_FILTER = 8,
        DI_HIGH_LOW_FILTER = 9,
        AI_LP_FILTER_ORDER = 10,
        AI_HYSTERESIS = 11,
        MODULE_NUMBER = 14,
        SERIAL_NUMBER = 15,
        FW_VERSION = 16
    }
    /// <summary>
    /// Numbered consecutively from 1: DIGITAL 1, ANALOG 2, RELAY 3, INTERNAL 4. kvIOPinType uses
    /// the same numbers for its first three names.
    /// </summary>
    public enum kvIOModuleType
    {
        DIGITAL = 1,
        ANALOG,
        RELAY,
        INTERNAL
    }
    /// <summary>
    /// Implicit numbering gives DIRECTION_OUT the value 2.
    /// </summary>
    public enum kvIOPinDirection
    {
        DIRECTION_IN = 1,
        DIRECTION_OUT
    }
    public enum kvIOPinType
    {
        DIGITAL = 1,
        ANALOG,
        RELAY
    }
    /// <summary>
    /// Only the first member is explicit; the rest follow as 9, 10 and 11, matching the same-named
    /// kvIOGetInfo members, so AI_HYSTERESIS is 11 in both.
    /// </summary>
    public enum kvIOSetInfo
    {
        DI_LOW_HIGH_FILTER = 8,
        DI_HIGH_LOW_FILTER,
        AI_LP_FILTER_ORDER,
        AI_HYSTERESIS
    }
}
