/*
 * Picks a pane style by view model type. Schema designers get DocumentStyle, tool windows get
 * ToolStyle, and anything else gets the base selector's result.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Studio.Pane
{
    public class PanesStyleSelector : StyleSelector
    {
        public Style ToolStyle { get; set; }
        public Style DocumentStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Checked first, so this branch wins if an item matches both types.
            if (item is ViewModels.SchemaDesignerViewModel)
                return DocumentStyle;

            else if (item is ViewModels.ToolWindowViewModel)
                return ToolStyle;

            return base.SelectStyle(item, container);
        }
    }
}
