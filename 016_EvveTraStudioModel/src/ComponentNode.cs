/*
 * Places a ComponentInfo in a schema and builds the node's own objects from it. It creates one
 * Entry per signal description, each holding a single Signal owned by this node, and one Property
 * per property description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Infrastructure.Xml;
using EvveTra.Studio.Model.Resources;

namespace EvveTra.Studio.Model
{
    /// <summary>
    /// Describes a component in the <see cref="Schema" />
    /// </summary>
    public class ComponentNode : ConnectableSchemaNode, ICloneable
    {
        public int Id { get; set; }
        public int Priority { get; set; }
        public ComponentInfo Info { get; }
        public IList<Property> Properties { get; set; }
        
        public ComponentNode() { }

        /// <summary>
        /// The parameterless constructor leaves Info, the entries and Properties unset. This
        /// constructor fills all three and rejects a null info.
        /// </summary>
        public ComponentNode(ComponentInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            Info = info;

            CreateInputEntries();
            CreateOutputEntries();
            CreateProperties();
        }

        private void CreateInputEntries()
        {
            InputEntries = Info.InputSignals.Select(x => CreateEntryFromSignalInfo(x, SignalType.Input)).ToList();
        }

        private void CreateOutputEntries()
        {
            OutputEntries = Info.OutputSignals.Select(x => CreateEntryFromSignalInfo(x, SignalType.Output)).ToList();
        }

        private void CreateProperties()
        {
            Properties = Info.Properties.Select(pi => new Property(pi)).ToList();
        }

        /// <summary>
        /// Scans every schema in the project and takes the highest Id among items whose exact type
        /// is ComponentNode, plus one; subclasses are not counted. With existing ids 1 and 4 the
        /// result is 5, and with none it is 1.
        /// </summary>
        public void SetId(Project project)
        {
            var items = project.Schemas.SelectMany(p => p.SchemaItems).Where(p => p.GetType() == typeof (ComponentNode)).Cast<ComponentNode>().ToList();
            Id = items.Any() ? items.Max(p => p.Id) + 1 : 1;
        }

        private Entry CreateEntryFromSignalInfo(SignalInfo signalInfo, SignalType type)
        {
            Signal sig = new Signal(signalInfo) { ConnectableSchemaNode = this };
            return new Entry(type, new[] {sig});
        }

        /// <summary>
        /// Signals are handled by the base Clone; only the properties are cloned here, one by one.
        /// </summary>
        public new object Clone()
        {
            var clone = (ComponentNode)base.Clone();
            clone.Properties = Properties.Select(p => (Property)p.Clone()).ToList();
            return clone;
        }
    }
}
