/*
 * Deletes every node of the designer's schema, one at a time, through DeleteSchemaItemCommand. The
 * list is copied to an array first, so the loop does not depend on the collection while deletions
 * change the schema. It does nothing when SchemaNodes is null.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;
using System.Linq;

namespace EvveTra.Studio.Commands
{
    public class DeleteSchemaItemsCommand : Command
    {
        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public override void Execute()
        {
            if (SchemaDesigner.Schema.SchemaNodes != null)
            {
                var items = SchemaDesigner.Schema.SchemaNodes.ToArray();

                foreach (var item in items)
                {
                    DeleteItem(item);
                }
            }
        }

        private void DeleteItem(SchemaItemViewModel item)
        {
            ExecuteCommand(new DeleteSchemaItemCommand
            {
                Item = item,
                SchemaDesigner = SchemaDesigner
            });
        }
    }
}
