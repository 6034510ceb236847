/*
 * Chooses a data template for docked panes. Only component toolbox view models are matched, to
 * ComponentToolViewTemplate, and every other item falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace EvveTra.Studio.Pane
{
    public class PanesTemplateSelector : DataTemplateSelector
    {
        public PanesTemplateSelector()
        {

        }

        public DataTemplate ComponentToolViewTemplate
        {
            get;
            set;
        }

     
        public DataTemplate FileViewTemplate
        {
            get;
            set;
        }

        public DataTemplate FileStatsViewTemplate
        {
            get;
            set;
        }


        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var itemAsLayoutItem = item as LayoutContent;
            
            if (item is ViewModels.ComponentToolbox.ComponentToolboxViewModel)
                return ComponentToolViewTemplate;
    

            // The base DataTemplateSelector returns null, which leaves WPF to resolve the template
            // by other means, such as implicit data templates.
            return base.SelectTemplate(item, container);
        }
    }
}
