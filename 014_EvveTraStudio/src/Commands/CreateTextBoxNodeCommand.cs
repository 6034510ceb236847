/*
 * Creates a text box node view model from an existing TextBoxInfo view model for the schema
 * designer and places it at Position. It is returned without being added to any collection here.
 */
using System.Windows;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class CreateTextBoxNodeCommand : Command<TextBoxNodeViewModel>
    {
        private TextBoxNodeViewModel _textBoxNode;

        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public TextBoxInfoViewModel TextBoxInfo { get; set; }
        public Point Position { get; set; }

        public override void Execute()
        {
            CreateTextBoxNode();
            Result = _textBoxNode;
        }

        private void CreateTextBoxNode()
        {
            _textBoxNode = new TextBoxNodeViewModel(SchemaDesigner, TextBoxInfo)
            {
                Position = Position,
            };
        }
    }
}
