/*
 * Creates a printable area node view model whose model takes its width and height from Size. The
 * view model is placed at Position and returned, and this command adds it to no collection.
 */
using System.Windows;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class CreatePrintableAreaNodeCommand : Command<PrintableAreaNodeViewModel>
    {
        private PrintableAreaNodeViewModel _printableAreaNode;

        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public Point Position { get; set; }
        public Size Size { get; set; }

        public override void Execute()
        {
            CreateNode();
            Result = _printableAreaNode;
        }

        private void CreateNode()
        {
            _printableAreaNode = new PrintableAreaNodeViewModel(SchemaDesigner, new PrintableAreaNode(
                new PrintableAreaInfo{Width = Size.Width, Height = Size.Height}))
            {
                // Position is set on the view model, while the dimensions are fixed in the model's
                // PrintableAreaInfo at construction.
                Position = Position,
            };
        }
    }
}
