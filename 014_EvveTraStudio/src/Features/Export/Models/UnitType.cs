/*
 * A unit's type, copied by Id and Name into the export.
 */
using System;

namespace EvveTra.Studio.Features.Export.Models
{
    [Serializable]
    public class UnitType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
