using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EvveTra.Studio.Commands;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.ViewModels;
using ModelTextBoxInfo = EvveTra.Studio.Model.TextBoxInfo;

namespace EvveTra.Studio.Features.CopyPaste
{
    /// <summary>New rectangles, at the copied positions and sizes.</summary>
    public class CreateRectangleFromClipboardCommand : Command<CreateRectangleFromClipboardCommand.CreateResult>
    {
        public ClipboardSchema ClipboardSchema { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            // ToList runs the create commands immediately, in clipboard order. A missing list
            // yields an empty result.
            Result = new CreateResult
            {
                Rectangles = (ClipboardSchema.Rectangles ?? new RectangleNode[0])
                    .Select(r => ExecuteCommand(new CreateRectangleNodeCommand
                    {
                        SchemaDesigner = SchemaDesigner,
                        Position = new Point(r.X, r.Y),
                        Size = new Size(r.Width, r.Height)
                    }))
                    .ToList()
            };
        }

        public class CreateResult
        {
            public List<RectangleNodeViewModel> Rectangles { get; set; }
        }
    }

    /// <summary>New text boxes, with the copied text, font and position.</summary>
    public class CreateTextBoxFromClipboardCommand : Command<CreateTextBoxFromClipboardCommand.CreateResult>
    {
        public ClipboardSchema ClipboardSchema { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            // A missing list yields an empty result. ToList creates the text boxes immediately, in
            // clipboard order.
            Result = new CreateResult
            {
                TextBoxes = (ClipboardSchema.Textboxes ?? new TextBoxNode[0])
                    .Select(t => ExecuteCommand(new CreateTextBoxNodeCommand
                    {
                        SchemaDesigner = SchemaDesigner,
                        Position = new Point(t.X, t.Y),
                        TextBoxInfo = new TextBoxInfoViewModel(new ModelTextBoxInfo
                        {
                            Text = t.Text,
                            FontSize = t.FontSize,
                            IsBold = t.IsBold,
                            IsItalic = t.IsItalic
                        })
                    }))
                    .ToList()
            };
        }

        public class CreateResult
        {
            public List<TextBoxNodeViewModel> TextBoxes { get; set; }
        }
    }

    /// <summary>
    /// New component nodes from the current firmware's component with the copied id and revision,
    /// at the copied positions; a banned component stops it (ContainsBannedComponentException), a
    /// component the firmware lacks throws ComponentNotFoundException.
    /// </summary>
    public class CreateComponentsFromClipboardCommandHandler : Command<CreateComponentsFromClipboardCommandHandler.CreateResult>
    {
        private readonly CreateComponentsFromClipboardCommand _command;

        public CreateComponentsFromClipboardCommandHandler(CreateComponentsFromClipboardCommand command)
        {
            _command = command;
        }

        public override void Execute()
        {
            var result = new CreateResult();
            var clipboardComponents = _command.ClipboardSchema.Components ?? new ComponentNode[0];

            var created = clipboardComponents.Select(c =>
            {
                // No match throws ComponentNotFoundException, and nodes created earlier in this
                // paste already exist by then. SingleOrDefault also throws if the firmware lists
                // the same id and revision twice.
                var info = _command.CurrentFirmware.Components.SingleOrDefault(x => x.Id == c.ComponentInfoId && x.Revision == c.Revision)
                           ?? throw new ComponentNotFoundException();
                var node = ExecuteCommand(new CreateComponentNodeCommandHandler(
                    new CreateComponentNodeCommand(_command.SchemaDesigner, info, new Point(c.X, c.Y))));
                return (Clipboard: c, Node: node);
            }).ToArray();

            // The check runs on nodes that were already created. If it throws, those nodes exist
            // but have no copied property values.
            ExecuteCommand(new CheckForBannedComponentsCommandHandler(new CheckForBannedComponentsCommand(
                created.Select(c => c.Node.ComponentNode), _command.IgnoreComponentsInSchema, _command.Project)));

            // Property values are applied only after the ban check has passed.
            foreach (var (clipboardComponent, node) in created)
            {
                ExecuteCommand(new SetComponentPropertiesFromClipboardCommand { Component = node, ClipboardComponent = clipboardComponent });
                result.Components.Add(node);
                // Keyed by the copied node id, so connections can find the pasted nodes.
                // Dictionary.Add throws on a duplicate id.
                result.NodesById.Add(clipboardComponent.Id, node);
            }

            Result = result;
        }

        public class CreateResult
        {
            public List<ComponentNodeViewModel> Components { get; } = new List<ComponentNodeViewModel>();
            public Dictionary<Guid, ConnectableSchemaNodeViewModel> NodesById { get; } = new Dictionary<Guid, ConnectableSchemaNodeViewModel>();
        }
    }

    /// <summary>
    /// Puts the copied property values on a node (matched by property info id); properties the
    /// node does not have are skipped.
    /// </summary>
    public class SetComponentPropertiesFromClipboardCommand : Command
    {
        public ComponentNodeViewModel Component { get; set; }
        public ComponentNode ClipboardComponent { get; set; }

        public override void Execute()
        {
            foreach (var property in ClipboardComponent.Properties ?? new Property[0])
            {
                // Matched by property info id. SingleOrDefault throws if the node has two
                // properties with the same info id.
                var propertyViewModel = Component.Properties.SingleOrDefault(p => p.Info.Id == property.InfoId);
                if (propertyViewModel != null)
                {
                    propertyViewModel.Value = property.Value;
                }
            }
        }
    }
}
