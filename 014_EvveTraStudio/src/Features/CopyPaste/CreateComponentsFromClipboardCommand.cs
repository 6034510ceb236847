/*
 * Carries the inputs for creating components from a clipboard schema: the schema, the target
 * designer, the current firmware, the project and a flag. It does no work of its own.
 */
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.CopyPaste
{
    public class CreateComponentsFromClipboardCommand
    
    {
        public ClipboardSchema ClipboardSchema { get; set; }

        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public FirmwareViewModel CurrentFirmware { get; set; }

        public ProjectViewModel Project { get; set; }
        public bool IgnoreComponentsInSchema { get; set; }

        /// <summary>
        /// The constructor only copies each argument to its property; the properties stay settable
        /// afterwards, and no argument is checked for null.
        /// </summary>
        public CreateComponentsFromClipboardCommand(ClipboardSchema clipboardSchema, SchemaDesignerViewModel schemaDesigner, 
            FirmwareViewModel currentFirmware, ProjectViewModel project, bool ignoreComponentsInSchema)
        {
            ClipboardSchema = clipboardSchema;
            SchemaDesigner = schemaDesigner;
            CurrentFirmware = currentFirmware;
            Project = project;
            IgnoreComponentsInSchema = ignoreComponentsInSchema;
        }
    }
}
