using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;
using EvveTra.Switching.Core;
using EvveTra.Switching.Services;
using EvveTra.Switching.Services.Configuration;
using EvveTra.Switching.Services.Devices;
using EvveTra.Switching.Services.EvveTraId;
using EvveTra.Switching.Services.Firmware;
using EvveTra.Switching.Services.NetList;
using EvveTra.Tests.Can;
using EvveTraUnit.Stub;
using Xunit;
using NetlistAcknowledgeType = EvveTra.Can.Nmea2000.Pgns.EvveTra.Netlist.AcknowledgeType;

namespace EvveTra.Tests.Switching
{
    /// <summary>
    /// The switching services, each from its entry point, against simulated units on the
    /// stand-in bus with the Studio online through its communicator.
    /// </summary>
    [Collection(StandInBus.Name)]
    public class SwitchingJobTests
    {
        /// <summary>
        /// The two rows hold distinct, non-0xFF bytes, so a row written to the wrong address or
        /// left erased shows up in the flash compare.
        /// </summary>
        private static readonly byte[] FirstRow = Enumerable.Range(0, 16).Select(i => (byte)(i * 7)).ToArray();
        private static readonly byte[] SecondPageRow = Enumerable.Range(0, 16).Select(i => (byte)(200 - i)).ToArray();

        [Fact]
        public void UnitsAreScannedByCategoryAndByDevice()
        {
            using var bus = UnitBus.Start(
                UnitBus.EvveTraUnit(ProductCodes.Sp8, 1001, 10),
                UnitBus.EvveTraUnit(ProductCodes.Sp12, 1002, 11),
                UnitBus.EvveTraUnit(ProductCodes.MFD, 1003, 12),
                new SimulatedUnit(1, ManufacturingCodes.RayMarine, ProductCodes.RMK6, 1004, 13));

            // The switching filter must take the Sp8 and the Sp12 only, which is why exactly two
            // additions are expected.
            using var switching = new DeviceScanner(bus.Communicator, new[] { DeviceCategoryFilter.EvvetraSwithing });
            using var keypads = new DeviceScanner(bus.Communicator, new[] { DeviceCategoryFilter.RMK6 });
            using var displays = new DeviceScanner(bus.Communicator, new[] { new DeviceFilter(ManufacturingCodes.EvveTra, ProductCodes.MFD) });
            // An empty filter list matches every unit, including the one from the other
            // manufacturer.
            using var all = new DeviceScanner(bus.Communicator, Enumerable.Empty<DeviceFilter>());
            var added = new ConcurrentQueue<DeviceInfo>();
            switching.DevicesChanged += (device, action) => { if (action == DeviceScannerAction.Added) added.Enqueue(device); };
            switching.Start();
            keypads.Start();
            displays.Start();
            all.Start();

            // The scanners take the same answers in turn; the last one has all four.
            Assert.True(StandInBus.WaitFor(() => all.Devices.Count() == 4 && added.Count == 2, 5000));
            Assert.Equal(new uint[] { 1001, 1002 }, switching.Devices.Select(d => d.SerialNumber).OrderBy(s => s));
            var sp8 = switching.Devices.Single(d => d.ProductCode == ProductCodes.Sp8);
            Assert.Equal((10, ProductCodes.Sp8), ((int)sp8.EvvetraId, (int)sp8.BootloaderInfo.GlobalInformation.ProductCode));
            var keypad = Assert.Single(keypads.Devices);
            // The keypad is listed under RMK6HackProductCode, and its real product code is kept in
            // OriginalProductCode.
            Assert.Equal((ProductCodes.RMK6HackProductCode, ProductCodes.RMK6, 13, 1004u), ((int)keypad.ProductCode, (int)keypad.OriginalProductCode, (int)keypad.EvvetraId, keypad.SerialNumber));
            Assert.Equal(1003u, Assert.Single(displays.Devices).SerialNumber);
        }

        [Fact]
        public async Task FirmwareIsUpgradedFromAnIntelHexFile()
        {
            // The rows at 0x0000 and 0x0010 are contiguous, while the row at 0x0800 opens a second
            // page with a gap before it.
            var hexFile = UnitBus.WriteHexFile((0x0000, FirstRow), (0x0010, FirstRow), (0x0800, SecondPageRow));
            using var bus = UnitBus.Start(
                UnitBus.EvveTraUnit(ProductCodes.Sp8, 2001, 20),
                UnitBus.EvveTraUnit(ProductCodes.Sp8, 2002, 21),
                UnitBus.EvveTraUnit(ProductCodes.Sp12, 2003, 22));
            var (first, second, other) = (bus.Units[0], bus.Units[1], bus.Units[2]);
            // The Sp12 is left out of the parameters on purpose, so it must stay untouched.
            var parameters = new FirmwareUpgradeParameters { ProductCode = ProductCodes.Sp8, FirmwareFilePath = hexFile };
            parameters.AddUnit(first.Address, first.EvveTraId);
            parameters.AddUnit(second.Address, second.EvveTraId);
            var steps = new ConcurrentQueue<FirmwareUpgradeStep>();

            var states = await FirmwareUpgrader.UpgradeFirmware(parameters, bus.Communicator, CancellationToken.None, null, s => steps.Enqueue(s.Step));

            Assert.All(states, s => Assert.Equal((FirmwareUpgradeStep.Done, false), (s.Step, s.Failed)));
            Assert.Contains(FirmwareUpgradeStep.TransferData, steps);
            // The expected image is 32 written bytes, 0x800 − 32 = 2016 bytes of 0xFF for the gap,
            // and the 16-byte row, 2064 bytes in all.
            var image = FirstRow.Concat(FirstRow).Concat(Enumerable.Repeat((byte)0xFF, 0x800 - 32)).Concat(SecondPageRow).ToArray();
            foreach (var unit in new[] { first, second })
            {
                // The flash read starts at 0x08000000, and hex address 0 maps there.
                Assert.Equal(image, unit.ReadFlash(0x08000000, (uint)image.Length));
                Assert.Equal(ProgramType.UserApplication, unit.CurrentProgram);
            }
            // The unit that was not selected must still be erased.
            Assert.All(other.ReadFlash(0x08000000, 32), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public async Task TwoUnitTypesAreUpgradedSideBySide()
        {
            using var bus = UnitBus.Start(UnitBus.EvveTraUnit(ProductCodes.MCU, 2101, 23), UnitBus.EvveTraUnit(ProductCodes.Sp8, 2102, 24));

            // As the upgrade dialog does: one upgrade per unit type, at once, over the one
            // communicator. A few rounds, since the two send their pages at the same moment only
            // now and then.
            for (var round = 0; round < 6; round++)
            {
                // The 0x3000 bytes make 768 rows, and a value changes every 16 bytes. Adding the
                // product code and the round makes each unit's image and each round's image
                // differ, so stale or crossed data fails the compare. The byte cast wraps as
                // intended.
                var images = bus.Units.Select(u => Enumerable.Range(0, 0x3000).Select(i => (byte)(i / 16 * 3 + u.ProductCode + round)).ToArray()).ToList();
                var upgrades = bus.Units.Select((unit, i) =>
                {
                    var image = images[i];
                    // The row addresses go up to 0x2FF0, which fits the 16-bit address field.
                    var hexFile = UnitBus.WriteHexFile(Enumerable.Range(0, image.Length / 16).Select(r => ((ushort)(r * 16), image.Skip(r * 16).Take(16).ToArray())).ToArray());
                    var parameters = new FirmwareUpgradeParameters { ProductCode = (byte)unit.ProductCode, FirmwareFilePath = hexFile };
                    parameters.AddUnit(unit.Address, unit.EvveTraId);
                    return FirmwareUpgrader.UpgradeFirmware(parameters, bus.Communicator, CancellationToken.None, null);
                }).ToList();

                foreach (var states in await Task.WhenAll(upgrades))
                {
                    Assert.Equal((FirmwareUpgradeStep.Done, false), (states.Single().Step, states.Single().Failed));
                }
                for (var i = 0; i < images.Count; i++)
                {
                    Assert.Equal(images[i], bus.Units[i].ReadFlash(0x08000000, (uint)images[i].Length));
                    // Done can be reported before the unit is back in its application, so the
                    // program is waited for rather than asserted at once.
                    Assert.True(StandInBus.WaitFor(() => bus.Units[i].CurrentProgram == ProgramType.UserApplication));
                }
            }
        }

        [Fact]
        public void AHexRowWithAWrongChecksumIsRefused()
        {
            var goodRow = UnitBus.HexRow(0x0010, 0, FirstRow);
            var hexFile = UnitBus.WriteHexFile((0x0000, FirstRow));
            // The row at 0x0000 is swapped for the 0x0010 row with its checksum forced to 00. The
            // expected checksum is then the good row's last two hex digits, and the actual one is
            // 0.
            File.WriteAllText(hexFile, File.ReadAllText(hexFile).Replace(UnitBus.HexRow(0x0000, 0, FirstRow), goodRow.Substring(0, goodRow.Length - 2) + "00"));
            var parameters = new FirmwareUpgradeParameters { ProductCode = ProductCodes.Sp8, FirmwareFilePath = hexFile };

            // The file is read before anything goes on the bus.
            var refused = Assert.Throws<IncorrectHexFileRowChecksumException>(() =>
            {
                // The communicator is never connected. The exception must come synchronously from
                // the call, before its first await, which is why Throws is used and not
                // ThrowsAsync.
                _ = FirmwareUpgrader.UpgradeFirmware(parameters, new EvveTra.Communication.Communicator(), CancellationToken.None, null);
            });

            Assert.Equal((2, (byte)0, Convert.ToByte(goodRow.Substring(goodRow.Length - 2), 16)), (refused.RowNumber, refused.ActualChecksum, refused.ExpectedChecksum));
        }

        [Fact]
        public async Task ANetlistIsLoadedFromThePacketsAndFromAFile()
        {
            using var bus = UnitBus.Start(UnitBus.EvveTraUnit(ProductCodes.MCU, 3001, 1));
            var master = bus.Units[0];
            // Enough components for several signal packets, and one too large for a packet.
            var components = Enumerable.Range(0, 12).Select(i => Component((uint)i, 3)).Append(Component(99, 30)).ToList();
            var properties = new[] { new ComponentPropertiesRecord(0) { Properties = { new PropertyData { Id = 1, Value = new byte[] { 1, 2, 3 } } } } };
            var parameters = new NetListLoaderParameters { MasterNmeaAddress = master.Address, MasterEvveTraId = master.EvveTraId, NetListChecksum = 4711 };
            var steps = new ConcurrentQueue<NetListLoaderStep>();

            await NetlistLoader.TransferNetlist(parameters, components, properties, bus.Communicator, CancellationToken.None, s => steps.Enqueue(s.Step));

            Assert.Equal(4711u, master.Netlist.CheckSum);
            Assert.True(master.Netlist.SignalPackets > 2);
            Assert.Equal(components.SelectMany(c => c.Signals).Select(s => (s.Id, s.MemoryOffset)), master.Netlist.Components.SelectMany(c => c.Signals).Select(s => (s.Id, s.MemoryOffset)));
            Assert.Equal(properties[0].GetData(), master.Netlist.PropertyData);
            // SendComplete must be the last step reported.
            Assert.Equal(NetListLoaderStep.SendComplete, steps.Last());

            // The project file keeps the packets as the project built them (addressed to 0).
            var file = Path.Combine(Path.GetTempPath(), $"evvetra-{Guid.NewGuid():N}.xml");
            new XDocument(new XElement("project", new XElement("netList", new XAttribute("checkSum", 815),
                new XElement("signalsDataTransferPackets", components.Take(2).GetSignalDataTransferPackages(0, 0, 0).Select(Packet)),
                new XElement("propertiesDataTransferPackets", properties.GetPropertyDataTransferPackages(0, 0, 0).Select(Packet))))).Save(file);
            var netlist = FileNetlistReader.GetNetListData(file);
            // The checksum comes from the file, 815, and replaces the 4711 used above.
            parameters.NetListChecksum = netlist.Checksum;

            await NetlistLoader.TransferNetlist(parameters, netlist.Base64SignalsNetListTransferPacket, netlist.Base64PropertiesNetListTransferPacket, bus.Communicator, CancellationToken.None);

            Assert.Equal(815u, master.Netlist.CheckSum);
            Assert.Equal(new uint[] { 0, 1 }, master.Netlist.Components.Select(c => c.Id));
            Assert.Equal(properties[0].GetData(), master.Netlist.PropertyData);
        }

        [Fact]
        public async Task EvveTraIdsAreSetSp8First()
        {
            using var bus = UnitBus.Start(
                UnitBus.EvveTraUnit(ProductCodes.Sp12, 4001, 30),
                new SimulatedUnit(1, ManufacturingCodes.RayMarine, ProductCodes.RMK6, 4002, 31),
                UnitBus.EvveTraUnit(ProductCodes.Sp8, 4003, 32));
            var (sp12, keypad, sp8) = (bus.Units[0], bus.Units[1], bus.Units[2]);
            var parameters = new EvveTraIdConfiguratorParameters();
            parameters.AddUnit(40, sp12.SerialNumber, ProductCodes.Sp12, sp12.Address);
            // The keypad is registered under its substituted product code, as the scanner reports
            // it.
            parameters.AddUnit(41, keypad.SerialNumber, ProductCodes.RMK6HackProductCode, keypad.Address);
            parameters.AddUnit(42, sp8.SerialNumber, ProductCodes.Sp8, sp8.Address);
            var written = new ConcurrentQueue<(uint?, bool)>();

            await EvveTraIdConfigurator.Configure(parameters, bus.Communicator, CancellationToken.None, s =>
            {
                // Progress reports without a current unit are skipped, so only per-unit writes are
                // recorded.
                if (s.CurrentUnitSerialNumber != null) written.Enqueue((s.CurrentUnitSerialNumber, s.CurrentUnitWriteFailed));
            });

            // The write order differs from both the parameter order and the bus order, which shows
            // that the Sp8 is taken first, then the Sp12, then the keypad.
            Assert.Equal(new (uint?, bool)[] { (4003, false), (4001, false), (4002, false) }, written);
            Assert.Equal(new byte[] { 40, 41, 42 }, new[] { sp12.EvveTraId, keypad.EvveTraId, sp8.EvveTraId });
        }

        [Fact]
        public async Task TheMasterIsUnset()
        {
            using var bus = UnitBus.Start(UnitBus.EvveTraUnit(ProductCodes.MCU, 5001, 3));
            var master = bus.Units[0];

            await MasterConfigurator.UnsetMaster(new UnsetMasterParameters
            {
                ServiceEvveTraId = bus.Communicator.StudioEvveTraId,
                MasterEvveTraId = master.EvveTraId,
                MasterNmeaAddress = master.Address
            }, bus.Communicator, CancellationToken.None);

            var record = Assert.Single(master.Netlist.Components);
            // Once unset, the master holds one component record: id 2, version 2, no signals, with
            // checksum 1000.
            Assert.Equal((1000u, 2u, (byte)2, 0), (master.Netlist.CheckSum, record.Id, record.Version, record.Signals.Count));
        }

        [Fact]
        public async Task UnitsArePinged()
        {
            using var bus = UnitBus.Start(UnitBus.EvveTraUnit(ProductCodes.Sp8, 6001, 40), UnitBus.EvveTraUnit(ProductCodes.Sp12, 6002, 41));

            Assert.True(await new DeviceUtility(bus.Communicator, CancellationToken.None).Ping(bus.Units.Select(u => u.Address)));
        }

        [Fact]
        public async Task AnAddressWhereNoUnitAnswersFailsThePing()
        {
            using var bus = UnitBus.Start(UnitBus.EvveTraUnit(ProductCodes.Sp8, 7001, 50));

            // The ping is started but not awaited, so its request is already out when time is
            // skipped. Address 17 holds no unit.
            var ping = new DeviceUtility(bus.Communicator, CancellationToken.None).Ping(new[] { bus.Units[0].Address, (byte)17 });
            // The request is out; its ten seconds pass.
            UnitBus.SkipTime(TimeSpan.FromSeconds(11));

            Assert.False(await ping);
        }

        [Fact]
        public async Task ANetlistRefusedByAUnitThatIsNoMasterStopsTheTransfer()
        {
            using var bus = UnitBus.Start(UnitBus.EvveTraUnit(ProductCodes.Sp8, 8001, 60));
            var unit = bus.Units[0];
            var refused = false;
            // The flag is combined with |=, so later groups cannot clear a refusal that has
            // already been seen.
            bus.Communicator.ParameterGroupReceived += (pg, sourceInfo) => refused |= pg is NetlistAcknowledgementPg { AckType: NetlistAcknowledgeType.NegativeAcknowledge };
            var parameters = new NetListLoaderParameters { MasterNmeaAddress = unit.Address, MasterEvveTraId = unit.EvveTraId, NetListChecksum = 1 };

            var transfer = NetlistLoader.TransferNetlist(parameters, new[] { Component(1, 1) }, Enumerable.Empty<ComponentPropertiesRecord>(), bus.Communicator, CancellationToken.None);
            Assert.True(StandInBus.WaitFor(() => refused));
            // The refusal is not what the setup waits for, so it waits out its 15 seconds.
            UnitBus.SkipTime(TimeSpan.FromSeconds(16));

            var failed = await Assert.ThrowsAsync<ServiceExecutionException>(() => transfer);
            // The failure names the step it stopped in.
            Assert.Contains(nameof(NetListLoaderStep.SetupDataTransfer), failed.Message);
            // The refusing unit keeps no netlist at all.
            Assert.Null(unit.Netlist);
        }

        [Fact]
        public async Task AUnitThatComesOnTheBusLateIsAskedAgain()
        {
            var hexFile = UnitBus.WriteHexFile((0x0000, FirstRow));
            using var bus = UnitBus.Start(UnitBus.EvveTraUnit(ProductCodes.Sp12, 9001, 70));
            // The late unit's NAME loses 251 to the Studio and 250 to the first unit: it will be 249.
            var parameters = new FirmwareUpgradeParameters { ProductCode = ProductCodes.Sp8, FirmwareFilePath = hexFile };
            // The unit is registered by its expected address, 249, and its id, 71, before it
            // exists on the bus.
            parameters.AddUnit(249, 71);

            // The upgrade asks for the bootloader information before it returns to wait.
            var upgrade = FirmwareUpgrader.UpgradeFirmware(parameters, bus.Communicator, CancellationToken.None, null);
            // The late unit joins only after the upgrade has sent its first request, so it misses
            // that request.
            var late = bus.Add(UnitBus.EvveTraUnit(ProductCodes.Sp8, 9002, 71));
            Assert.True(StandInBus.WaitFor(() => late.IsAddressClaimed));
            Assert.Equal(249, late.Address);
            // The 11 seconds end the upgrade's wait, after which it asks again and the late unit
            // answers.
            UnitBus.SkipTime(TimeSpan.FromSeconds(11));

            var state = Assert.Single(await upgrade);
            Assert.Equal((FirmwareUpgradeStep.Done, false), (state.Step, state.Failed));
            Assert.Equal(FirstRow, late.ReadFlash(0x08000000, 16));
        }

        private static ComponentRecord Component(uint id, int signals)
        {
            var record = new ComponentRecord(id, 1, false);
            // Signal ids are id × 100 + i and stay unique while a component has fewer than 100
            // signals. Memory offsets are 4 apart.
            record.Signals.AddRange(Enumerable.Range(0, signals).Select(i => new Signal(id * 100 + (uint)i, (uint)i * 4)));
            return record;
        }

        private static XElement Packet(EvveTraProprietaryFastpacketPgBase packet)
        {
            // Each packet is stored as the Base64 of its data in a "data" attribute.
            return new XElement("netListTransferPacket", new XAttribute("data", Convert.ToBase64String(packet.GetData())));
        }
    }
}
