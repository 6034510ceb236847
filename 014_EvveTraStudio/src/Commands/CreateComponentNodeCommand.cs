/*
 * Bundles the designer, the component info and the drop point into one data object, and pairs it
 * with a handler command whose Execute builds a component node view model from that data and
 * stores it in Result.
 */
using System.Windows;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class CreateComponentNodeCommand
    {
        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public ComponentInfoViewModel ComponentInfo { get; set; }
        public Point Position { get; set; }

        public CreateComponentNodeCommand(SchemaDesignerViewModel schemaDesigner, ComponentInfoViewModel componentInfo, Point position)
        {
            SchemaDesigner = schemaDesigner;
            ComponentInfo = componentInfo;
            Position = position;

        }
    }
    public class CreateComponentNodeCommandHandler :  Core.Commands.Command<ComponentNodeViewModel>
    {
        private readonly CreateComponentNodeCommand _command;
        public CreateComponentNodeCommandHandler(CreateComponentNodeCommand command)
        {
            _command = command;
        }
        public override void Execute()
        {
            // Position is assigned through the object initializer, so it is applied after the
            // ComponentNodeViewModel constructor has run.
            Result = new ComponentNodeViewModel(_command.SchemaDesigner, _command.ComponentInfo) { Position = _command.Position };
        }
    }
}
