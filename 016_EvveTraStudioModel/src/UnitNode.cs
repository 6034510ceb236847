/*
 * Component node built from a unit type's component that keeps a back reference to its unit; Clone
 * defers to the base clone.
 */
using System;

namespace EvveTra.Studio.Model
{
    public class UnitNode : ComponentNode, ICloneable
    {
        public UnitNode()
        {
            
        }

        public UnitNode(Unit unit) : base(unit.UnitType.UnitComponent)
        {
            Unit = unit;
        }

        public Unit Unit { get; set; }

        public new object Clone()
        {
            return base.Clone();
        }
    }
}
