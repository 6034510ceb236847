using System.Windows;
using System.Windows.Media;
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    /// <summary>
    /// A free text box: its text in the chosen size and style, without a border; selecting it
    /// shades it.
    /// </summary>
    internal class TextBoxShape : NodeShape
    {
        public TextBoxNodeViewModel TextBoxNode => Item as TextBoxNodeViewModel;

        public TextBoxShape(TextBoxNodeViewModel node, VirtualCanvas parent) : base(node, parent)
        {
            // Transparent rather than null, because WPF still hit-tests a transparent brush, so
            // the box stays selectable where these are painted.
            Fill = Brushes.Transparent;
            BorderBrush = Brushes.Transparent;
        }

        protected override bool PropertyChangeAffectsBounds(string propertyName)
        {
            // Any of these changes the size of the rendered text and therefore the bounds.
            return base.PropertyChangeAffectsBounds(propertyName)
                   | propertyName == nameof(TextBoxNodeViewModel.Text)
                   | propertyName == nameof(TextBoxNodeViewModel.FontSize)
                   | propertyName == nameof(TextBoxNodeViewModel.IsBold)
                   | propertyName == nameof(TextBoxNodeViewModel.IsItalic);
        }

        protected override double GetFontSize()
        {
            // A size of zero or less falls back to the base shape's font size.
            return TextBoxNode.FontSize > 0 ? TextBoxNode.FontSize : base.GetFontSize();
        }

        protected override FontWeight GetFontWeight()
        {
            return TextBoxNode.IsBold ? FontWeights.Bold : FontWeights.Normal;
        }

        protected override FontStyle GetFontStyle()
        {
            return TextBoxNode.IsItalic ? FontStyles.Italic : FontStyles.Normal;
        }

        protected override void InternalUpdateVisual()
        {
            base.InternalUpdateVisual();
            // Applied after the base update, so these values override whatever the base sets on
            // the text element.
            TextElement.FontSize = GetFontSize();
            TextElement.FontWeight = GetFontWeight();
            TextElement.FontStyle = GetFontStyle();
        }

        protected override string GetNodeText()
        {
            return TextBoxNode.Text;
        }
    }
}
