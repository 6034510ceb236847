/*
 * Serializable description of a drawn symbol: position, size, border, font, alignment and text,
 * all written as XML attributes. The four empty subclasses add no data. The XmlInclude attributes
 * let XmlSerializer accept them wherever SymbolInfo is declared and tag each one with its type.
 */
using System.Xml.Serialization;

namespace EvveTra.Studio.Model
{
    [XmlInclude(typeof(Line))]
    [XmlInclude(typeof(Square))]
    [XmlInclude(typeof(SnappingPoint))]
    [XmlInclude(typeof(TextBox))]
    public class SymbolInfo
    {
        [XmlAttribute("x")]
        public int X { get; set; }

        [XmlAttribute("y")]
        public int Y { get; set; }

        [XmlAttribute("width")]
        public int Width { get; set; }

        [XmlAttribute("height")]
        public int Height { get; set; }

        [XmlAttribute("border_thickness")]
        public int BorderThickness { get; set; }

        [XmlAttribute("font_size")]
        public int FontSize { get; set; }

        [XmlAttribute("alignment")]
        public string Alignment { get; set; }

        [XmlAttribute("text")]
        public string Text { get; set; }
    }

    public class Line : SymbolInfo
    { }

    public class Square : SymbolInfo
    { }

    public class SnappingPoint : SymbolInfo
    { }

    public class TextBox : SymbolInfo
    { }
}
