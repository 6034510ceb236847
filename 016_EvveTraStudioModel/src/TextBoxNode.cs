/*
 * Schema node that wraps a text box's info, fixed at construction.
 */
using System;

namespace EvveTra.Studio.Model
{
    public class TextBoxNode : SchemaNode, ICloneable
    {
        public TextBoxInfo Info { get; }

        public TextBoxNode(TextBoxInfo info)
        {
            this.Info = info;
        }
    }
}
