/*
 * A named, sortable schema holding a list of schema items, created empty by the constructor. For
 * XmlSerializer, the array and its items are both named SchemaNodes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EvveTra.Studio.Model
{
    [Serializable]
    public class Schema
    {
        public class WellKnownId
        {
            public static readonly int Default = 1;
        }

        public Schema()
        {
            SchemaItems = new List<SchemaItem>();
        }

        [XmlArray("SchemaNodes")]
        [XmlArrayItem("SchemaNodes")]
        public List<SchemaItem> SchemaItems { get; set; }

        public int Id { get; set; }

        public int SortIndex { get; set; }

        public string Name { get; set; }
    }
}
