using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EvveTra.Communication;
using EvveTra.Communication.Ports;
using EvveTra.Communication.Services;
using EvveTra.Infrastructure.Abstractions;
using EvveTra.Switching.Core;
using EvveTra.Tests.Can;
using EvveTraUnit.Stub;
using Xunit;

namespace EvveTra.Tests.Switching
{
    /// <summary>
    /// The Studio online as the program puts it there (the interface found by the scanner, the
    /// communicator on it), with simulated units on the other channel of the stand-in bus.
    /// </summary>
    internal sealed class UnitBus : IDisposable
    {
        private readonly List<SimulatedUnit> _units = new List<SimulatedUnit>();

        private UnitBus()
        {
            StandInBus.Adapter(0);
            Communicator = new Communicator();
            Communicator.SetCurrentInterface(new InterfaceScanner().Interfaces.OfType<KvaserInterfaceInfo>().Single(i => i.ChannelNumber == 0));
            Communicator.Start();
            Assert.True(StandInBus.WaitFor(() => Communicator.IsAddressClaimed));
        }

        public Communicator Communicator { get; }

        public IReadOnlyList<SimulatedUnit> Units => _units;

        /// <summary>
        /// The Studio, then the units; each unit's NAME (its id as device instance) loses to the
        /// Studio's, so the units take the addresses below the Studio's.
        /// </summary>
        public static UnitBus Start(params SimulatedUnit[] units)
        {
            var bus = new UnitBus();
            foreach (var unit in units)
            {
                bus.Add(unit);
            }
            Assert.True(StandInBus.WaitFor(() => units.All(u => u.IsAddressClaimed)
                && units.Select(u => u.Address).Append(bus.Communicator.Address).Distinct().Count() == units.Length + 1));
            return bus;
        }

        public SimulatedUnit Add(SimulatedUnit unit)
        {
            _units.Add(unit);
            unit.Start();
            return unit;
        }

        public static SimulatedUnit EvveTraUnit(int productCode, uint serialNumber, byte evveTraId)
        {
            return new SimulatedUnit(1, ManufacturingCodes.EvveTra, productCode, serialNumber, evveTraId);
        }

        public void Dispose()
        {
            SystemTime.SetUtcNow(null);
            foreach (var unit in _units)
            {
                unit.Dispose();
            }
            Communicator.Dispose();
        }

        /// <summary>
        /// Moves the clock that the services' timeouts run on forward, so a wait for an answer
        /// that is not coming ends at the manager's next check.
        /// </summary>
        public static void SkipTime(TimeSpan time)
        {
            SystemTime.SetUtcNow(() => DateTime.UtcNow + time);
        }

        /// <summary>
        /// An Intel HEX file with the given data rows (address, bytes) behind an extended linear
        /// address record for 0x0800xxxx, each row with its checksum.
        /// </summary>
        public static string WriteHexFile(params (ushort Address, byte[] Data)[] rows)
        {
            var text = new StringBuilder();
            text.AppendLine(HexRow(0, 4, new byte[] { 0x08, 0x00 }));
            foreach (var (address, data) in rows)
            {
                text.AppendLine(HexRow(address, 0, data));
            }
            text.AppendLine(HexRow(0, 1, new byte[0]));

            var path = Path.Combine(Path.GetTempPath(), $"evvetra-{Guid.NewGuid():N}.hex");
            File.WriteAllText(path, text.ToString());
            return path;
        }

        public static string HexRow(ushort address, byte type, byte[] data)
        {
            var bytes = new[] { (byte)data.Length, (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
            var checksum = (byte)-bytes.Sum(b => b);
            return ":" + string.Concat(bytes.Append(checksum).Select(b => b.ToString("X2")));
        }
    }
}
