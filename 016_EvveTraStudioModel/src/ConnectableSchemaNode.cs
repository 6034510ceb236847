/*
 * Base class for schema nodes that have input and output entries. The signal views are flattened
 * from the entries on every read, and Signals joins both sides with Union, which drops duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Studio.Model
{
    public abstract class ConnectableSchemaNode : SchemaNode, ICloneable
    {
        public IList<Entry> InputEntries { get; protected set; }
        public IEnumerable<Signal> InputSignals => InputEntries.SelectMany(e => e.Signals);

        public IList<Entry> OutputEntries { get; protected set; }
        public IEnumerable<Signal> OutputSignals => OutputEntries.SelectMany(e => e.Signals);

        public IEnumerable<Signal> Signals => InputSignals.Union(OutputSignals);

        /// <summary>
        /// Entries are cloned first. Each cloned signal whose owner is still this original node is
        /// then pointed at the clone, while signals owned by another node keep that owner.
        /// </summary>
        public new object Clone()
        {
            var clone = (ConnectableSchemaNode) base.Clone();
            clone.InputEntries = InputEntries.Select(e => (Entry) e.Clone()).ToList();
            foreach (var sig in clone.InputSignals.Where(s => s.ConnectableSchemaNode == this))
                sig.ConnectableSchemaNode = clone;
            clone.OutputEntries = OutputEntries.Select(e => (Entry) e.Clone()).ToList();
            foreach (var sig in clone.OutputSignals.Where(s => s.ConnectableSchemaNode == this))
                sig.ConnectableSchemaNode = clone;
            return clone;
        }
    }
}
