/*
 * Node view model for a printable area. The constructor wraps the node's Info in a new
 * PrintableAreaInfoViewModel and stores the node as SchemaItem; the parameterless constructor
 * leaves both unset.
 */
using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    public class PrintableAreaNodeViewModel : SchemaNodeViewModel
    {
        #region Properties
        public PrintableAreaInfoViewModel Info { get; set; }

        #endregion

        #region Constructors
        public PrintableAreaNodeViewModel() { }

        public PrintableAreaNodeViewModel(SchemaDesignerViewModel schemaDesigner, PrintableAreaNode node)
            : base(schemaDesigner)
        {
            var infoViewModel = new PrintableAreaInfoViewModel(node.Info);

            Info = infoViewModel;

            SchemaItem = node;
        }
        #endregion
    }
}
