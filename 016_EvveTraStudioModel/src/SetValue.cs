/*
 * One entry of a numeric set constraint: a key, its display text and a visibility expression.
 * Clone copies all three.
 */
using System;

namespace EvveTra.Studio.Model
{
    public class SetValue : ICloneable
    {
        public long Key { get; set; }

        public string Text { get; set; }

        public string VisibilityExpression { get; set; }

        public object Clone() {
            return new SetValue() {
                Key = Key,
                Text = Text,
                VisibilityExpression = VisibilityExpression
            };
        }
    }
}
