/*
 * Position of an item on a schema and whether it is placed; Clone copies memberwise.
 */
using System;

namespace EvveTra.Studio.Model
{
    public class SchemaItem : ICloneable
    {
        public double X { get; set; }

        public double Y { get; set; }

        public bool IsPlacedInSchema { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
