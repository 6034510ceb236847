/*
 * Adds a connection to the schema designer's Nodes collection instead of a schema's SchemaNodes.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.SchemaHandling
{
  public class AddConnectionToSchemaCommand : Command
  {
    public SchemaDesignerViewModel SchemaDesigner { get; set; }
    public ConnectionViewModel Connection { get; set; }

    public override void Execute()
    {
      SchemaDesigner.Nodes.Add(Connection);
    }
  }
}
