/*
 * Payload class holding one settable SchemaDesignerViewModel reference and nothing else.
 */
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Messages;

public class ActivateSchemaDesigner
{
    public SchemaDesignerViewModel ActiveSchemaDesigner { get; set; }
}
