using System;

namespace EvveTra.Studio.Features.CopyPaste.Models
{
    public class PortalNode
    {
        /// <summary>
        /// A copied connection whose EndNodeId equals this Guid ends at this portal.
        /// </summary>
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public Signal[] Signals { get; set; } = new Signal[0];
    }

    public class PortalSignalInfo
    {
        public string Name { get; set; }
        public string DataTypeName { get; set; }
    }
}
