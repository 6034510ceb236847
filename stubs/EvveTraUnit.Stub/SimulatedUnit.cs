// Stand-in for a unit on the EvveTra CAN bus, which cannot be had here: an EvveTra switching
// unit, master module or display (manufacturer 304), or another maker's NMEA 2000 device such as
// the RMK6 keypad. It runs the project's own NMEA 2000 controller (J1939 address claim, product
// information, commanded address fields) on a channel of the canlib32 stand-in bus, and an
// EvveTra unit answers the EvveTra messages of the Studio's services from what it holds: its
// bootloader information; entering and leaving the bootloader; setup, erase, page transfer and
// page writes into its flash, each checked by its CRC; netlist transfers into a master module;
// its id configuration.
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.Kvaser;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Configuration;
using BootloadingAcknowledge = EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading.AcknowledgeType;
using ConfigurationAcknowledge = EvveTra.Can.Nmea2000.Pgns.EvveTra.Configuration.AcknowledgeType;
using NetlistAcknowledgeType = EvveTra.Can.Nmea2000.Pgns.EvveTra.Netlist.AcknowledgeType;
using ManufacturingCodes = EvveTra.Switching.Core.ManufacturingCodes;
using ProductCodes = EvveTra.Switching.Core.ProductCodes;

namespace EvveTraUnit.Stub
{
    /// <summary>
    /// A netlist the unit received: the setup, then the packets in order.
    /// </summary>
    public class ReceivedNetlist
    {
        public uint CheckSum { get; set; }

        public List<ComponentRecord> Components { get; } = new List<ComponentRecord>();

        public List<byte> PropertyData { get; } = new List<byte>();

        public int SignalPackets { get; set; }

        public int PropertyPackets { get; set; }

        internal ushort AnnouncedSignalPackets { get; set; }

        internal ushort AnnouncedPropertyPackets { get; set; }
    }

    public class SimulatedUnit : IDisposable
    {
        private const int PageSize = FlashPage.FlashPageSize;

        private readonly object _lock = new object();
        private readonly N2kControllerConfiguration _configuration;
        private readonly J1939Controller _controller;
        private readonly Dictionary<uint, byte[]> _flash = new Dictionary<uint, byte[]>();
        private BootloadingSetupPg _bootloadingSetup;
        private uint? _pageAddress;
        private byte[] _pageBuffer;
        private ReceivedNetlist _netlistTransfer;
        private byte _evveTraId;

        /// <summary>
        /// A unit on the given channel of the stand-in bus; its NAME carries the serial number
        /// and, as device instance, its EvveTra id.
        /// </summary>
        public SimulatedUnit(int channel, int manufacturerCode, int productCode, uint serialNumber, byte evveTraId)
        {
            ManufacturerCode = manufacturerCode;
            ProductCode = productCode;
            SerialNumber = serialNumber;
            _evveTraId = evveTraId;

            _configuration = new N2kControllerConfiguration(new N2kParameterGroupFactory())
            {
                ManufacturerCode = manufacturerCode,
                UniqueNumber = (int)(serialNumber & 0x1FFFFF),
                DeviceInstance = evveTraId,
                ProductCode = productCode,
                ModelId = $"Unit {productCode}",
                ModelSerialCode = serialNumber.ToString()
            };
            _configuration.UseNmea2000Compability();
            if (manufacturerCode == ManufacturingCodes.EvveTra)
            {
                _configuration.AddParameterGroupReceivedHandler((pg, sourceInfo, context) => OnParameterGroupReceived(pg));
            }
            _controller = new J1939Controller(_configuration, new KvaserCanAdapter(channel));
        }

        public int ManufacturerCode { get; }

        public int ProductCode { get; }

        public uint SerialNumber { get; }

        public byte Address => _controller.Address;

        public bool IsAddressClaimed => _controller.IsAddressClaimed;

        /// <summary>
        /// The unit's id on the EvveTra bus. An EvveTra unit keeps it apart from its NAME; for
        /// another maker's device it is the NAME's device instance, which NMEA 2000 commands set.
        /// </summary>
        public byte EvveTraId => ManufacturerCode == ManufacturingCodes.EvveTra ? _evveTraId : _configuration.DeviceInstance;

        public ProgramType CurrentProgram { get; private set; } = ProgramType.UserApplication;

        /// <summary>
        /// Only master modules hold a netlist.
        /// </summary>
        public bool IsMasterModule => ProductCode == ProductCodes.MCU || ProductCode == ProductCodes.MCUv2;

        /// <summary>
        /// The last netlist whose transfer completed.
        /// </summary>
        public ReceivedNetlist Netlist { get; private set; }

        public void Start()
        {
            _controller.Start();
        }

        public void Stop()
        {
            _controller.Stop();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// The flash from the given address on; bytes never written read 0xFF.
        /// </summary>
        public byte[] ReadFlash(uint address, uint length)
        {
            lock (_lock)
            {
                var data = new byte[length];
                for (uint i = 0; i < length; i++)
                {
                    var pageAddress = (address + i) / PageSize * PageSize;
                    data[i] = _flash.TryGetValue(pageAddress, out var page) ? page[(address + i) - pageAddress] : (byte)0xFF;
                }
                return data;
            }
        }

        private void OnParameterGroupReceived(IParameterGroup parameterGroup)
        {
            if (!(parameterGroup is EvveTraProprietaryFastpacketPgBase message))
            {
                return;
            }
            if (parameterGroup.DestinationAddress != _controller.Address && parameterGroup.DestinationAddress != J1939.GlobalAddress)
            {
                return;
            }
            if (message.EvveTraDestination != EvveTraId && message.EvveTraDestination != 255)
            {
                return;
            }

            EvveTraProprietaryFastpacketPgBase reply;
            lock (_lock)
            {
                reply = Answer(message);
            }
            if (reply != null)
            {
                reply.EvveTraSource = EvveTraId;
                reply.EvveTraDestination = message.EvveTraSource;
                _controller.Write(reply, parameterGroup.SourceAddress);
            }
        }

        private EvveTraProprietaryFastpacketPgBase Answer(EvveTraProprietaryFastpacketPgBase message)
        {
            switch (message)
            {
                case BootloadingGetBootloaderInfoPg _:
                    return BootloaderInfo();
                case BootloadingPgBase bootloading when bootloading.SocketId != ProductCode:
                    // A message for the units of another product.
                    return null;
                case BootloadingAbortPg abort:
                    _bootloadingSetup = null;
                    _pageAddress = null;
                    return Acknowledge(abort, true);
                case BootloadingJumpToPrimaryBootloaderPg jump:
                    CurrentProgram = ProgramType.PrimaryBootloader;
                    return Acknowledge(jump, true);
                case BootloadingSetupPg setup:
                    var inBootloader = CurrentProgram == ProgramType.PrimaryBootloader && setup.BootloaderFileProductCode == ProductCode;
                    _bootloadingSetup = inBootloader ? setup : null;
                    return Acknowledge(setup, inBootloader);
                case BootloadingErasePg erase:
                    if (_bootloadingSetup != null)
                    {
                        for (var pageAddress = erase.StartAddress / PageSize * PageSize; pageAddress <= erase.StopAddress; pageAddress += PageSize)
                        {
                            _flash[pageAddress] = ErasedPage();
                        }
                    }
                    return Acknowledge(erase, _bootloadingSetup != null);
                case BootloadingApplicationDataTransferHeaderPg header:
                    _pageAddress = _bootloadingSetup != null ? header.FlashPageStartAddress : (uint?)null;
                    _pageBuffer = ErasedPage();
                    return Acknowledge(header, _pageAddress != null);
                case BootloadingApplicationDataTransferPg data:
                    if (_pageAddress == data.FlashPageStartAddress)
                    {
                        Array.Copy(data.RawData, 0, _pageBuffer, data.PackageOffset, Math.Min(data.PacketSize, data.RawData.Length));
                    }
                    return null;
                case BootloadingWritePagePg writePage:
                    var pageIsWhole = _pageAddress == writePage.StartAddress
                        && Crc(_pageBuffer.Take(writePage.SizeToCalculateCrcOn).ToArray()) == writePage.CrcOfDataInPage;
                    if (pageIsWhole)
                    {
                        _flash[writePage.StartAddress] = _pageBuffer;
                        _pageAddress = null;
                    }
                    return Acknowledge(writePage, pageIsWhole);
                case BootloadingProgrammingCompletePg complete:
                    var imageIsWhole = _bootloadingSetup != null
                        && Crc(ReadFlash(complete.ApplicationStart, complete.TotalFlashFileSize)) == complete.CRC32Checksum;
                    if (imageIsWhole)
                    {
                        _bootloadingSetup = null;
                    }
                    return Acknowledge(complete, imageIsWhole);
                case BootloadingRunApplicationPg run:
                    CurrentProgram = ProgramType.UserApplication;
                    // The master module and the programming interface restart at once, without
                    // an answer.
                    return ProductCode == ProductCodes.MCU || ProductCode == ProductCodes.ProgrammingInterface ? null : Acknowledge(run, true);

                case SetupNetlistDataTransferPg setup:
                    _netlistTransfer = IsMasterModule
                        ? new ReceivedNetlist { CheckSum = setup.CheckSum, AnnouncedSignalPackets = setup.ComponentTransferPacketCount, AnnouncedPropertyPackets = setup.PropertyTransferPacketCount }
                        : null;
                    return NetlistAcknowledge(_netlistTransfer != null);
                case NetlistSignalsDataTransferPacketPg signals:
                    var signalsInOrder = _netlistTransfer != null && signals.PacketNumber == _netlistTransfer.SignalPackets;
                    if (signalsInOrder)
                    {
                        _netlistTransfer.Components.AddRange(signals.Records);
                        _netlistTransfer.SignalPackets++;
                    }
                    return NetlistAcknowledge(signalsInOrder);
                case NetlistPropertiesDataTransferPacketPg properties:
                    var propertiesInOrder = _netlistTransfer != null && properties.PacketNumber == _netlistTransfer.PropertyPackets;
                    if (propertiesInOrder)
                    {
                        _netlistTransfer.PropertyData.AddRange(properties.Data);
                        _netlistTransfer.PropertyPackets++;
                    }
                    return NetlistAcknowledge(propertiesInOrder);
                case NetlistCompletePg complete:
                    var transfer = _netlistTransfer;
                    var netlistIsWhole = transfer != null
                        && complete.CheckSum == transfer.CheckSum
                        && complete.ComponentTransferPacketCount == transfer.SignalPackets && transfer.SignalPackets == transfer.AnnouncedSignalPackets
                        && complete.PropertyTransferPacketCount == transfer.PropertyPackets && transfer.PropertyPackets == transfer.AnnouncedPropertyPackets;
                    if (netlistIsWhole)
                    {
                        Netlist = transfer;
                        _netlistTransfer = null;
                    }
                    return NetlistAcknowledge(netlistIsWhole);

                case WriteUnitConfigurationPg configuration:
                    return configuration.UnitSerial == SerialNumber && configuration.ConfigurationType == ProductCode
                        ? Configure(configuration.Parameters)
                        : null;
                default:
                    return null;
            }
        }

        private BootloadingGetBootloaderInfoReplyPg BootloaderInfo()
        {
            var reply = new BootloadingGetBootloaderInfoReplyPg
            {
                SocketId = (byte)ProductCode,
                CurrentlyRunningProgram = CurrentProgram
            };
            reply.GlobalInformation.ProductCode = (uint)ProductCode;
            reply.GlobalInformation.ProductVersion = 1;
            reply.GlobalInformation.SerialNumber = SerialNumber;
            return reply;
        }

        private ConfigurationAcknowledgementPg Configure(IEnumerable<UnitConfigurationParameter> parameters)
        {
            var known = true;
            foreach (var parameter in parameters)
            {
                switch (parameter.Id)
                {
                    case UnitConfigurationParameterIdType.EvveTraCanBusId:
                        _evveTraId = parameter.Value[0];
                        break;
                    default:
                        known = false;
                        break;
                }
            }
            return new ConfigurationAcknowledgementPg { AckType = known ? ConfigurationAcknowledge.Acknowledge : ConfigurationAcknowledge.NegativeAcknowledge };
        }

        private static BootloadingAcknowledgePg Acknowledge(BootloadingPgBase request, bool positive)
        {
            return new BootloadingAcknowledgePg
            {
                SocketId = request.SocketId,
                GroupFunctionAck = request.GroupFunction,
                AckType = positive ? BootloadingAcknowledge.Acknowledge : BootloadingAcknowledge.NegativeAcknowledge
            };
        }

        private static NetlistAcknowledgementPg NetlistAcknowledge(bool positive)
        {
            return new NetlistAcknowledgementPg { AckType = positive ? NetlistAcknowledgeType.Acknowledge : NetlistAcknowledgeType.NegativeAcknowledge };
        }

        private static byte[] ErasedPage()
        {
            return Enumerable.Repeat((byte)0xFF, PageSize).ToArray();
        }

        /// <summary>
        /// The STM32 CRC the unit computes over its flash, over the data padded with 0xFF to whole
        /// words.
        /// </summary>
        private static uint Crc(byte[] data)
        {
            var padded = data.Concat(Enumerable.Repeat((byte)0xFF, (4 - data.Length % 4) % 4)).ToArray();
            return BitConverter.ToUInt32(new Crc32(Crc32.STM32x).ComputeHash(padded, 0, padded.Length), 0);
        }
    }
}
