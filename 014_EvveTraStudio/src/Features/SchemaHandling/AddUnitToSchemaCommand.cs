/*
 * Places a unit node on a schema only after two checks: the unit must be allowed in a schema, and
 * it must not already be placed in the project. The first check that fails shows a warning box and
 * stops the command. Placement itself is handed to AddComponentToSchemaCommandHandler with the
 * unit node, schema, project, precondition flag and optional position. Warnings are sent through
 * Messenger.Default, while the injected messenger is only passed on to the nested command.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Events;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using WpfMessageBox = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;

namespace EvveTra.Studio.Features.SchemaHandling
{
    public class AddUnitToSchemaCommand
    {
        public UnitNodeViewModel UnitNode { get; set; } = null!;
        public ProjectViewModel Project { get; set; } = null!;
        public SchemaViewModel Schema { get; set; } = null!;
        public SchemaDesignerViewModel SchemaDesigner { get; set; } = null!;
        /// <summary>
        /// Null means no position is given, and that null is forwarded unchanged to the component
        /// placement.
        /// </summary>
        public Point? Position { get; set; } = null!;

        public bool CheckPreConditions { get; set; }

        public AddUnitToSchemaCommand(
            UnitNodeViewModel unitNode,
            ProjectViewModel project,
            SchemaViewModel schema,
            SchemaDesignerViewModel schemaDesigner,
            bool checkPreConditions,
            Point? position = null)
        {
            UnitNode = unitNode;
            Project = project;
            SchemaDesigner = schemaDesigner;
            CheckPreConditions = checkPreConditions;
            Position = position;
            Schema = schema;
        }
    }

    public class AddUnitToSchemaCommandHandler(AddUnitToSchemaCommand command, IMessenger messenger) : Command
    {
        private readonly AddUnitToSchemaCommand _command = command;
        private readonly IMessenger _messenger = messenger;

        public override void Execute()
        {
            if (!UnitIsAllowedInSchema())
                return;

            AddUnitNodeToSchema();
        }

        private void ShowUnitIsNotAllowedInSchemaWarning()
        {
            Messenger.Default.Send(new ShowMessageBox
            {
                Title = SchemaDesignerRes.CannotPlaceUnit,
                Text = SchemaDesignerRes.UnitIsNotAllowedInSchema,
                Image = WpfMessageBox.WpfMessageBoxImage.Warning,
                Button = WpfMessageBox.WpfMessageBoxButton.OK,
                DefaultResult = WpfMessageBox.WpfMessageBoxResult.OK
            });
        }

        /// <summary>
        /// The checks run in order and only the first failure is reported, so a unit that is both
        /// disallowed and already placed shows only the disallowed warning.
        /// </summary>
        private bool UnitIsAllowedInSchema()
        {
            if (!Query(new UnitIsAllowedInSchema { UnitNode = _command.UnitNode }))
            {
                //warning
                ShowUnitIsNotAllowedInSchemaWarning();
                return false;
            }

            if (UnitIsInSchema())
            {
                ShowUnitIsInSchemaWarning();
                return false;
            }

            return true;
        }

        private bool UnitIsInSchema()
        {
            // The query receives only the unit node and the project, not the target schema.
            return Query(new UnitIsInSchemaQuery { UnitNode = _command.UnitNode, Project = _command.Project });
        }

        private static void ShowUnitIsInSchemaWarning()
        {
            Messenger.Default.Send(new ShowMessageBox
            {
                Title = SchemaDesignerRes.CannotPlaceUnit,
                Text = SchemaDesignerRes.UnitHasAlreadyBeenPlacedInSchema,
                Image = WpfMessageBox.WpfMessageBoxImage.Warning,
                Button = WpfMessageBox.WpfMessageBoxButton.OK,
                DefaultResult = WpfMessageBox.WpfMessageBoxResult.OK
            });
        }

        private void AddUnitNodeToSchema()
        {
            // CheckPreConditions is passed through unchanged; this handler runs no further checks
            // of its own before placement.
            ExecuteCommand(new AddComponentToSchemaCommandHandler(
                new AddComponentToSchemaCommand(_command.UnitNode, _command.Schema, _command.Project,
                    _command.CheckPreConditions, _command.Position), _messenger));
        }
    }
}
