/*
 * Places a component node in a schema. When CheckPreConditions is set, it first runs the
 * master-unit check and stops if that fails. Otherwise it evaluates the node's expressions,
 * assigns its id from the project, appends it to SchemaNodes, marks it placed and applies the
 * optional position. The command object only carries inputs, and the handler reads them once in
 * Execute.
 */
using System.Windows;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Features.SchemaHandling
{
  public class AddComponentToSchemaCommand
  {
    public ComponentNodeViewModel ComponentNode { get; set; }
    public SchemaViewModel Schema { get; set; }
    public ProjectViewModel Project { get; set; }
    /// <summary>
    /// Null means the node keeps whatever position it already has.
    /// </summary>
    public Point? Position { get; set; }
    public bool CheckPreConditions { get; set; }
    
    public AddComponentToSchemaCommand(ComponentNodeViewModel componentNode, SchemaViewModel schema, ProjectViewModel project, bool checkPreConditions, Point? position = default)
    {
      ComponentNode = componentNode;
      Schema = schema;
      Project = project;
      CheckPreConditions = checkPreConditions;
      Position = position;
    }
  }

  public class AddComponentToSchemaCommandHandler : Command
  {
    private readonly AddComponentToSchemaCommand _command;
    private readonly IMessenger _messenger;

    public AddComponentToSchemaCommandHandler(AddComponentToSchemaCommand command, IMessenger messenger)
    {
      _command = command;
      _messenger = messenger;
    }

    public override void Execute()
    {
      // When preconditions fail, nothing is changed: the node is neither added nor marked placed,
      // and the user has already been told through the messenger.
      if (_command.CheckPreConditions && !PreConditionsAreMet())
        return;

      _command.ComponentNode.EvaluateExpressions();
      // The id is assigned from the project before the node joins the schema collection, so
      // anything reacting to the add sees the final id.
      SetComponentId();
      _command.Schema.SchemaNodes.Add(_command.ComponentNode);
      _command.ComponentNode.IsPlacedInSchema = true;
      SetComponentPositionIfProvided();
    }

    private bool PreConditionsAreMet()
    {
      return !ComponentIsMissingRequiredMasterUnit();
    }

    /// <summary>
    /// Returns true when the node lacks a required master unit. In that case it also sends the full
    /// check result as a message, so the explanation travels with the refusal.
    /// </summary>
    private bool ComponentIsMissingRequiredMasterUnit()
    {
      var componentsAreMissingRequiredMasterUnitResult = ExecuteCommand(
        new CheckForComponentsMissingRequiredMasterUnitCommandHandler(
          new CheckForComponentsMissingRequiredMasterUnitCommand(_command.Project, new [] { _command.ComponentNode })));

      if (componentsAreMissingRequiredMasterUnitResult.IsValid)
        return false;

      _messenger.Send(new ComponentsAreMissingRequiredMasterUnitMessage(componentsAreMissingRequiredMasterUnitResult));
      return true;
    }

    private void SetComponentPositionIfProvided()
    {
      if (_command.Position != null)
        _command.ComponentNode.Position = _command.Position.Value;
    }

    private void SetComponentId()
    {
      _command.ComponentNode.ComponentNode.SetId(_command.Project.Project);
    }
  }
}
