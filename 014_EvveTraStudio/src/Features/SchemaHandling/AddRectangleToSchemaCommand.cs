/*
 * Adds a rectangle node to a schema by delegating entirely to the project's AddRectangleNode
 * method.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.SchemaHandling
{
  public class AddRectangleToSchemaCommand : Command
  {
    public RectangleNodeViewModel RectangleNode { get; set; }
    public ProjectViewModel Project { get; set; }
    public SchemaViewModel Schema { get; set; }

    public override void Execute()
    {
      Project.AddRectangleNode(RectangleNode, Schema);
    }
  }
}
