using System;

namespace EvveTra.Studio.Features.CopyPaste.Models
{
    public class ComponentNode
    {
        public Guid Id { get; set; }
        public uint ComponentInfoId { get; set; }
        public byte Revision { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        /// <summary>
        /// Defaults to an empty array so a new node has no null list to iterate.
        /// </summary>
        public Property[] Properties { get; set; } = new Property[0];
    }
}
