/*
 * Appends a connection splitter node directly to the schema's node collection, with no project
 * bookkeeping or checks.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.SchemaHandling
{
  public class AddConnectionSplitterToSchemaCommand : Command
  {
    public ConnectionSplitterNodeViewModel ConnectionSplitterNode { get; set; }
    public SchemaViewModel Schema { get; set; }

    public override void Execute()
    {
      Schema.SchemaNodes.Add(ConnectionSplitterNode);
    }
  }
}
