/*
 * Abstract schema node whose Clone hides the inherited one but delegates to it.
 */
using System;

namespace EvveTra.Studio.Model
{
    public abstract class SchemaNode : SchemaItem, ICloneable
    {
        public new object Clone()
        {
            return base.Clone();
        }
    }
}
