/*
 * Holds a text box's text, font size and bold or italic flags, identified by a numeric Id and a
 * Guid that both constructors set to a new value.
 */
using System;

namespace EvveTra.Studio.Model
{
    public class TextBoxInfo
    {
        public uint Id { get; set; }
        public Guid Guid { get; set; }

        public string Text { get; set; }

        public bool IsItalic { get; set; }

        public bool IsBold { get; set; }

        public double FontSize { get; set; }

        public TextBoxInfo()
        {
            Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Chains to the parameterless constructor so a Guid is still generated; FontSize and the
        /// style flags keep their defaults.
        /// </summary>
        public TextBoxInfo(string text, uint id) : this()
        {
            Id = id;
            Text = text;
        }
    }
}
