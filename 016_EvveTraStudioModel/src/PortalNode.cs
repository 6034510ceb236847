/*
 * A schema node for a portal starts with one empty input entry and one empty output entry, exposed
 * as InputEntry and OutputEntry. AddSignal then appends a new single-signal entry on the side that
 * matches the signal's type.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Studio.Model
{
	public class PortalNode : ConnectableSchemaNode
	{
		public PortalInfo Info { get; private set; }

		public Entry InputEntry => InputEntries.FirstOrDefault();
		public Entry OutputEntry => OutputEntries.FirstOrDefault();

		public PortalNode(PortalInfo info)
		{
			Info = info;
			InputEntries = new List<Entry> { new Entry(SignalType.Input) };
			OutputEntries = new List<Entry> { new Entry(SignalType.Output) };
		}

		public void AddSignal(Signal signal)
		{
			if (signal.Type == SignalType.Input)
				InputEntries.Add(CreateEntryWithSignal(signal));
			else
				OutputEntries.Add(CreateEntryWithSignal(signal));
		}

		Entry CreateEntryWithSignal(Signal signal)
		{
			var entry = new Entry(signal.Type);
			entry.Signals.Add(signal);
			return entry;
		}
	}
}
