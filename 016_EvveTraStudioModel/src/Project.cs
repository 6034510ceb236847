/*
 * Holds a project's units, portal definitions and schemas, along with file and firmware metadata,
 * and runs whole-project passes over the schemas' nodes. Two checks raise events: one reports
 * unconnected portal signals and removes them, the other reports a connection splitter that lacks
 * an input connection. Memory layout runs in a fixed order. UpdateMemoryOffsets first assigns bit
 * offsets to component output signals. It then copies offsets onto portal output signals from
 * matching connected portal inputs, repeating until a SHA-512-based checksum of those offsets
 * stops changing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Semver;
using EvveTra.Studio.Model.Resources;

namespace EvveTra.Studio.Model
{
	/// <summary>
	/// Contains all units of one same logical group and all data related to them,
	/// namely schemas and portals
	/// </summary>
	public class Project
	{

		public static uint CurrentFileFormatVersion => 2;

		public string Name { get; set; }

		public List<Unit> Units { get; private set; }

		public bool ExpandedPortals { get; set; }

		public List<PortalInfo> Portals { get; private set; }

		public List<Schema> Schemas { get; set; }
		
		public Firmware CurrentFirmware { get; set; }
		
		public DateTime LastSavedDateTime { get; set; }

		public SchemaSize SchemaSize { get; set; }

		public bool NeverSaved { get; set; }

		public uint FileFormatVersion { get; set; }

		public byte[] CheckSum { get; set; }

		public SemVersion OriginalFirmwareVersion { get; set; }

		public Version CurrentFirmwareVersion { get; set; }

		public Dictionary<Guid, Guid> CopiedPortalGuidLookup { get; private set; }
		public Dictionary<Guid, Guid> CopiedSignalInfoGuidLookup { get; private set; }

		public DateTime? SavedAt { get; set; }

		public Version ProjectStudioVersion { get; set; }

		public uint OriginDeserializedNetListCheckSum { get; set; }

		public uint OriginCalculatedNetListCheckSum { get; set; }

		public Project()
		{
			FileFormatVersion = CurrentFileFormatVersion;
			NeverSaved = true;
			Name = GeneralRes.NewProjectDefaultFileName;
			Units = new List<Unit>();
			Portals = new List<PortalInfo>();
			Schemas = new List<Schema>();
			CopiedPortalGuidLookup = new Dictionary<Guid, Guid>();
			CopiedSignalInfoGuidLookup = new Dictionary<Guid, Guid>();
			ExpandedPortals = true;
		}

		public Unit GetMasterUnit()
		{
			return GetMasterUnit(null);
		}

		/// <summary>
		/// Both branches yield the first master unit other than the excluded one, or null. The
		/// count test keeps SingleOrDefault from ever seeing two matches, so several masters return
		/// the first one instead of throwing.
		/// </summary>
		public Unit GetMasterUnit(Unit unitToExcludeInSearch)
		{
			var masterUnit = ((Units.Count(u => u.IsProjectMaster && u != unitToExcludeInSearch) < 2) ?
				Units.SingleOrDefault(u => u.IsProjectMaster && u != unitToExcludeInSearch) :
				Units.FirstOrDefault(u => u.IsProjectMaster && u != unitToExcludeInSearch));
			return masterUnit;
		}

		/// <summary>
		/// Behaves like the Connections splitter check: Reports and deletes unconnected signals
		/// </summary>
		public void CheckForUnconnectedPortalSignals()
		{
			var portalNodes = Schemas.SelectMany(s => s.SchemaItems.OfType<PortalNode>());
			foreach(var portal in portalNodes)
			{
				// The list is taken before RemoveAll, so the event still receives the signals that
				// were removed.
				var unconnectedSignals = portal.Signals.Where(s => !s.Connections.Any()).ToList();
				if(unconnectedSignals.Any())
				{
					portal.InputEntry.Signals.RemoveAll(s => !s.Connections.Any());
					portal.OutputEntry.Signals.RemoveAll(s => !s.Connections.Any());
					OnUnconnectedPortalSignalsFound(unconnectedSignals, portal);
				}
			}
		}

		/// <summary>
		/// Behaves like the Unconnected Portals signals check: Reports the first Connectionsplitter without an incoming connection
		/// </summary>
		public void CheckForConnectionSplittersWithoutIncomingConnection()
		{
			var connectionSplitters = Schemas.SelectMany(s => s.SchemaItems.OfType<ConnectionSplitterNode>());
			foreach(var connectionSplitter in connectionSplitters)
			{
				// The null-conditional makes a splitter with no input signal at all count as
				// lacking a connection. The loop returns after the first report, so at most one
				// splitter is reported per call.
				var inSignal = connectionSplitter.InputSignals.FirstOrDefault();
				var connection = inSignal?.Connections.FirstOrDefault();
				if(connection == null)
				{
					OnConnectionSplittersWithoutIncomingConnectionFound(connectionSplitter);
					return;
				}
			}
		}

		public event Action<ConnectionSplitterNode> ConnectionSplittersWithoutIncomingConnectionFound;
		public void OnConnectionSplittersWithoutIncomingConnectionFound(ConnectionSplitterNode node)
		{
			var handler = ConnectionSplittersWithoutIncomingConnectionFound;
			if(handler != null)
				ConnectionSplittersWithoutIncomingConnectionFound(node);
		}

		public event Action<IEnumerable<Signal>, PortalNode> UnconnectedPortalSignalsFound;
		public void OnUnconnectedPortalSignalsFound(IEnumerable<Signal> signals, PortalNode portal)
		{
			var handler = UnconnectedPortalSignalsFound;
			if(handler != null)
				UnconnectedPortalSignalsFound(signals, portal);
		}

		public uint UpdateOutputMemoryOffsets()
		{
			var cnSchemaItems = Schemas.SelectMany(s => s.SchemaItems.OfType<ComponentNode>()).ToList();
			// Only connected or hidden outputs get a slot, ordered widest first; LINQ ordering is
			// stable, so signals of equal width keep their schema order.
			var outputSignals = cnSchemaItems.SelectMany(cn => cn.OutputSignals, (cn, e) => new { cn, e })
											 .Where(a => a.e.Connections.Any() || a.e.Info.IsHidden)
											 .OrderByDescending(a => a.e.Info.DataType.NrBits)
											 .Select(a => a.e).ToList();
			uint offset = 0;
			uint lastOffset = 0;
			// Offsets are in bits and packed back to back. Example: widths 32, 16, 8 and 1 get
			// offsets 0, 32, 48 and 56, and 56 is returned. Because the NumericType widths are all
			// powers of two, placing the widest first leaves each offset a multiple of its own
			// width. The return value is the last start offset, or 0 when nothing qualifies, not
			// the total size.
			foreach(var signal in outputSignals.ToList())
			{
				signal.MemoryOffset = offset;
				lastOffset = signal.MemoryOffset;
				offset += (uint)signal.Info.DataType.NrBits;
			}
			return lastOffset;
		}

		public void UpdateMemoryOffsets()
		{
			UpdateOutputMemoryOffsets();
			UpdatePortalOutputMemoryOffsets();
		}

		void UpdatePortalOutputMemoryOffsets()
		{
			var schemaPortalOutputSignals = Schemas.SelectMany(s =>
				s.SchemaItems.OfType<PortalNode>().SelectMany(pn => pn.OutputSignals).ToArray()
				);
			var prevPortalOutputSignalsChecksum = GetPortalOutputSignalsChecksum(schemaPortalOutputSignals);
			var currentPortalOutputSignalsChecksum = prevPortalOutputSignalsChecksum - 1;
			// Starting current at prev minus 1 forces at least one pass; the unsigned subtraction
			// wraps from 0 to uint.MaxValue, so the two values still differ. Passes repeat until
			// one leaves the checksum unchanged, which lets offsets propagate through portals that
			// feed other portals.
			while(prevPortalOutputSignalsChecksum != currentPortalOutputSignalsChecksum)
			{
				foreach (var outputSignal in schemaPortalOutputSignals)
				{
					var portalNode = outputSignal.ConnectableSchemaNode as PortalNode;
					if (portalNode != null)
					{
						// Searches every node sharing this PortalInfo for a connected input
						// carrying the same SignalInfo; when none exists, the output gets
						// uint.MaxValue.
						var targetSignal = portalNode.Info.Portals.SelectMany(p => p.InputSignals)
							.FirstOrDefault(s => s.Info == outputSignal.Info && s.Connections.Any());

						outputSignal.MemoryOffset = targetSignal?.MemoryOffset ?? uint.MaxValue;
					}
				}

				currentPortalOutputSignalsChecksum = prevPortalOutputSignalsChecksum;
				prevPortalOutputSignalsChecksum = GetPortalOutputSignalsChecksum(schemaPortalOutputSignals);
			}
		}

		static uint GetPortalOutputSignalsChecksum(IEnumerable<Signal> portalOutputSignals)
		{
			// Hashes each signal's 4-byte offset in enumeration order and keeps the first four
			// hash bytes as a uint. SHA512.Create is used where the crypto service provider class
			// throws PlatformNotSupportedException.
			var bytes = portalOutputSignals.SelectMany(s => BitConverter.GetBytes(s.MemoryOffset)).ToArray();

			SHA512 hashProvider;
			try
			{
				hashProvider = new SHA512CryptoServiceProvider();
			}
			catch (PlatformNotSupportedException)
			{
				// Use alternate SHA512 implementation
				hashProvider = SHA512.Create();
			}

			var checksum = BitConverter.ToUInt32(hashProvider.ComputeHash(bytes), 0);
			return checksum;
		}
	}
}
