using System;

namespace EvveTra.Studio.Features.CopyPaste.Models
{
    public class ConnectionSplitterNode
    {
        public Guid Id { get; set; }
        public string DataTypeName { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class RectangleNode
    {
        public Guid Guid { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class TextBoxNode
    {
        public Guid Guid { get; set; }
        public string Text { get; set; }
        public double FontSize { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>The clipboard format under which a ClipboardSchema is stored (as JSON).</summary>
    public static class ClipboardFormatTypes
    {
        /// <summary>
        /// Writing and reading the clipboard both use this name, so data copied under a different
        /// name is not found by paste.
        /// </summary>
        public const string ClipboardSchema = "EvveTraStudio.ClipboardSchema";
    }
}
