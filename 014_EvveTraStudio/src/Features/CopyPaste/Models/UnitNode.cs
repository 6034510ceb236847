using System;
using System.Collections.Generic;

namespace EvveTra.Studio.Features.CopyPaste.Models
{
    /// <summary>
    /// A unit's node; pasted onto the project unit with the same Guid (UnitGuid).
    /// </summary>
    public class UnitNode : ComponentNode
    {
        public Guid UnitGuid { get; set; }
        public string UnitName { get; set; }
        public byte UnitTypeId { get; set; }
        public List<HardwareSupport> NeededHardwareSupport { get; set; } = new List<HardwareSupport>();

        public class HardwareSupport
        {
            public uint Id { get; set; }
            public string Name { get; set; }
        }
    }
}
