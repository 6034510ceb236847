/*
 * Creates a rectangle node view model whose RectangleInfo copies Size's width and height. The view
 * model is placed at Position and returned, and this command itself adds it to no collection.
 */
using System.Windows;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class CreateRectangleNodeCommand : Command<RectangleNodeViewModel>
    {
        private RectangleNodeViewModel _rectangleNode;

        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public Point Position { get; set; }
        public Size Size { get; set; }

        public override void Execute()
        {
            CreateRectangleNode();
            Result = _rectangleNode;
        }

        private void CreateRectangleNode()
        {
            _rectangleNode = new RectangleNodeViewModel(SchemaDesigner, new RectangleNode(
                new RectangleInfo{Width = Size.Width, Height = Size.Height}))
            {
                Position = Position,
            };
        }        
    }
}
