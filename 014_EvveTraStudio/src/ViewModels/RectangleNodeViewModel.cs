/*
 * Creates the schema-designer node for a rectangle, wrapping the node's Info in a
 * RectangleInfoViewModel and storing the node itself as SchemaItem.
 */
using System.ComponentModel.DataAnnotations;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Model;
using EvveTra.Windows.Core;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.ViewModels
{
    public class RectangleNodeViewModel : SchemaNodeViewModel
    {
        public RectangleInfoViewModel Info { get; set; }

        public RectangleNodeViewModel()
        {
        }

        public RectangleNodeViewModel(SchemaDesignerViewModel schemaDesigner, RectangleNode node) : base(schemaDesigner)
        {
            // A new info wrapper is created for each node view model, around the node's own Info.
            var info = new RectangleInfoViewModel(node.Info);
            Info = info;
            SchemaItem = node;
        }
    }
}
