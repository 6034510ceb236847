/*
 * A channel's sub setting, copied by Id and Name into the export.
 */
using System;

namespace EvveTra.Studio.Features.Export.Models
{
    [Serializable]
    public class SubSetting
    {
        public uint Id { get; set; }
        public string Name { get; set; }
    }
}
