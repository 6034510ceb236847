/*
 * Picks the concrete parameter-group class for an incoming proprietary NMEA 2000 message from its
 * PGN and payload. For the fast-packet range and PGN 126720 it first checks the manufacturer code
 * in bytes 0 and 1. It then reads a 24-bit sub-PGN from bytes 4 to 6 and a command byte at index
 * 10, and switches on that pair; most unrecognised pairs fall back to a generic type. For the
 * single-frame range and PGN 61184 it applies the same manufacturer check and maps only 65280 to a
 * dedicated type. Null comes back when the manufacturer check fails and for unknown commands under
 * sub-PGN 100500.
 */
using System;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public class EvveTraConditionalParameterGroupTypeResolver : IConditionalParameterGroupTypeResolver
    {
        /// <summary>
        /// Fixed priority value exposed through IConditionalParameterGroupTypeResolver.
        /// </summary>
        public byte Priority => 11;

        /// <summary>
        /// The fast-packet branch reads indexes 0, 1, 4 to 6 and 10, so context.Data needs at least
        /// 11 bytes there; the single-frame branch needs 2. Shorter arrays throw
        /// IndexOutOfRangeException. The manufacturer check runs first, so a foreign message with a
        /// short payload returns null without reaching index 10.
        /// </summary>
        public Type Resolve(int pgn, ConditionalParameterGroupTypeResolverContext context)
        {


            var data = context.Data;

            // 130816 to 131071 is the proprietary fast-packet range, the same one named in the
            // generic class's ParameterGroup attribute; 126720 is the addressable proprietary
            // fast-packet PGN.
            if ((pgn >= 130816 && pgn <= 131071) || (pgn == 126720))
            {
                // Another manufacturer's message in these ranges gets null rather than the generic
                // EvveTra type.
                if (!IsEvveTraManufacturer(data))
                {
                    return null;
                }

                // The sub-PGN is assembled low byte first: bytes 0x80, 0x1A, 0x06 at indexes 4, 5,
                // 6 give 0x061A80 = 400000, which selects the first case below.
                var receivedEvveTraPgn = data[6] << 16 | data[5] << 8 | data[4];

                // The command byte is the first byte after the 10-byte header that the generic
                // type keeps as its Data.
                var ebCommand = data[10];

                switch (receivedEvveTraPgn)
                {
                    case 400000:
                        switch (ebCommand)
                        {
                            case 1: return typeof(NetworkManagementServiceAvaliablePg);
                            case 2: return typeof(NetworkManagementRequestSyncronizationPg);
                            default:
                                return typeof(EvveTraProprietaryFastpacketGenericPg);
                        }
                    case 400001:
                        switch (ebCommand)
                        {
                            case 1: return typeof(SwitchStatusUpdatePg);
                            default:
                                return typeof(EvveTraProprietaryFastpacketGenericPg);
                        }
                    case 400002:
                        switch (ebCommand)
                        {
                            case 2: return typeof(SwitchControlUpdatePg);
                            case 16: return typeof(SwitchControlAcknowledgmentPg);
                            default:
                                return typeof(EvveTraProprietaryFastpacketGenericPg);
                        }
                    case 200200:
                        switch (ebCommand)
                        {
                            case 1: return typeof(NetworkControlRequestModePg);
                            case 2: return typeof(NetworkControlModeChangePg);
                            case 16: return typeof(NetworkControlModeAcknowledgePg);
                            default:
                                return typeof(EvveTraProprietaryFastpacketGenericPg);
                        }
                    // Unlisted commands under this sub-PGN fall back to BootloadingGenericPg, not
                    // to the generic fast-packet type.
                    case 200100:
                        switch (ebCommand)
                        {
                            case 1: return typeof(BootloadingSetupPg);
                            case 2: return typeof(BootloadingAcknowledgePg);
                            case 3: return typeof(BootloadingApplicationDataTransferPg);
                            case 4: return typeof(BootloadingApplicationDataTransferHeaderPg);
                            case 5: return typeof(BootloadingPageCrcPg);

                            case 0x10: return typeof(BootloadingErasePg);
                            case 0x11: return typeof(BootloadingWritePagePg);
                            case 0x80: return typeof(BootloadingProgrammingCompletePg);
                            case 0x81: return typeof(BootloadingAbortPg);

                            case 0x90: return typeof(BootloadingReadPg);
                            case 0x91: return typeof(BootloadingReadReplyPg);

                            case 0xa0: return typeof(BootloadingRunApplicationPg);
                            case 0x24: return typeof(BootloadingJumpToPrimaryBootloaderPg);
                            case 0x25: return typeof(BootloadingJumpToSecondondaryBootloaderPg);

                            case 0xb0: return typeof(BootloadingGetBootloaderInfoPg);
                            case 0xb1: return typeof(BootloadingGetBootloaderInfoReplyPg);
                            default:
                                return typeof(BootloadingGenericPg);
                        }
                    case 200002:
                        switch (ebCommand)
                        {
                            case 1:
                                return typeof(StorageTransferSetupPg);
                            case 2:
                                return typeof(StorageTransferPg);
                            case 3:
                                return typeof(StorageTransferCompletePg);
                            case 0x10:
                                return typeof(StorageAcknowledgementPg);
                            case 0x11:
                                return typeof(StorageRequestReadPg);
                            default:
                                return typeof(EvveTraProprietaryFastpacketGenericPg);
                        }
                    case 200001:
                        switch (ebCommand)
                        {
                            case 4:
                                return typeof(MasterModuleRequestCapabilitiesPg);
                            case 5:
                                return typeof(MasterModuleCapabilitiesInformationPg);
                            default:
                                return typeof(EvveTraProprietaryFastpacketGenericPg);
                        }
                    // As under 200100, an unlisted command here also yields BootloadingGenericPg.
                    case 200000:
                        switch (ebCommand)
                        {
                            case 1:
                                return typeof(SetupNetlistDataTransferPg);
                            case 2:
                                return typeof(NetlistSignalsDataTransferPacketPg);
                            case 3:
                                return typeof(NetlistPropertiesDataTransferPacketPg);
                            case 4:
                                return typeof(NetlistReadRequestPg);
                            case 0x10:
                                return typeof(NetlistAcknowledgementPg);
                            case 0x11:
                                return typeof(NetlistCompletePg);
                            default:
                                return typeof(BootloadingGenericPg);
                        }
                    case 100700:
                        switch (ebCommand)
                        {
                            case 1:
                                return typeof(CalibratePg);
                            case 2:
                                return typeof(SetProductionParametersPg);
                            case 3:
                                return typeof(ChannelCalibrationDataReportPg);
                            case 4:
                                return typeof(UnitCalibrationDataReportPg);
                            case 5:
                                return typeof(RequestCalibrationMeasurementsPg);
                            case 6:
                                return typeof(SelfTestPg);
                            case 0x7:
                                return typeof(EnoceanWirelessButtonPressPg);

                            case 0x10: return typeof(VerifyCalibrationMeasurementPg);

                            default:
                                return typeof(EvveTraProprietaryFastpacketGenericPg);
                        }
                    // Sub-PGNs 100600 and 100501 resolve to one type each, whatever the command
                    // byte holds.
                    case 100600:
                        return typeof(ChannelStatusPg);
                    case 100503:
                        switch (ebCommand)
                        {
                            case 1: return typeof(NetworkServiceAvailablePg);
                            default:
                                return typeof(EvveTraProprietaryFastpacketGenericPg);
                        }
                    case 100501:
                        return typeof(UnitControlPg);
                    case 100500:
                        // Under this sub-PGN any command other than 1 gives null, whereas the
                        // other sub-PGNs fall back to a generic type.
                        switch (ebCommand)
                        {
                            case 1: return typeof(DcModuleIoControlFunctionPg);
                            default:
                                return null;
                        }
                    case 100400:
                        switch (ebCommand)
                        {
                            case 1:
                                return typeof(WriteChannelConfigurationPg);
                            case 2:
                                return typeof(WriteUnitConfigurationPg);
                            case 3:
                                return typeof(ReadChannelConfigurationSettingsPg);
                            case 4:
                                return typeof(ReadChannelConfigurationReplyPg);
                            case 0x10:
                                return typeof(ConfigurationAcknowledgementPg);
                            case 0x11: return typeof(RequestSlaveConfigurationChecksumPg);
                            case 0x12: return typeof(SlaveConfigurationChecksumReplyPg);
                            default:
                                return typeof(EvveTraProprietaryFastpacketGenericPg);
                        }
                    // Unknown sub-PGNs from this manufacturer still decode as the generic
                    // fast-packet type.
                    default:
                        return typeof(EvveTraProprietaryFastpacketGenericPg);
                }

            }

            // 65280 to 65535 is the proprietary single-frame range, and 61184 is the addressable
            // proprietary single-frame PGN.
            if ((pgn >= 65280 && pgn <= 65535) || (pgn == 61184))
            {
                if (!IsEvveTraManufacturer(data))
                {
                    return null;
                }

                // Only 65280 has a dedicated type; other PGNs that pass the manufacturer check
                // drop through to the final return.
                if (pgn == 65280)
                {
                    return typeof(EvveTraApiPg);
                }
            }

            // Reached by PGNs outside both ranges and by EvveTra single-frame PGNs other than
            // 65280.
            return typeof(EvveTraProprietaryFastpacketGenericPg);
        }

        /// <summary>
        /// The manufacturer code is 11 bits: byte 0 gives the low 8 bits, and the low 3 bits of
        /// byte 1 give the high 3. For example, bytes 0x34, 0x9A give (0x9A &amp; 7) &lt;&lt; 8 |
        /// 0x34 = 0x234 = 564. The upper 5 bits of byte 1 are masked off.
        /// </summary>
        private bool IsEvveTraManufacturer(byte[] data)
        {
            var manuUint = (data[1] & 0x7) << 8 | data[0];
            return manuUint == ManufacturingCodes.EvveTra;
        }
    }
}
