/*
 * Declares one SymbolInfoViewModel subclass for each symbol model type (line, square, snapping
 * point, text box). Each only passes its typed model to the base, and GetViewModel chooses among
 * them.
 */
using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    public class LineViewModel : SymbolInfoViewModel
    {
        public LineViewModel(Line model) : base(model) { }
    }

    public class SquareViewModel : SymbolInfoViewModel
    {
        public SquareViewModel(Square model) : base(model) { }
    }

    public class SnappingPointViewModel : SymbolInfoViewModel
    {
        public SnappingPointViewModel(SnappingPoint model) : base(model) { }
    }

    public class TextBoxViewModel : SymbolInfoViewModel
    {
        public TextBoxViewModel(TextBox model) : base(model) { }
    }
}
