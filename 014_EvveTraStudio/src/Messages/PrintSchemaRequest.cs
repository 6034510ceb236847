using System.Collections.Generic;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Messages;

/// <summary>
/// Asks the main window to print the selected schemas of the project with the chosen attachments.
/// </summary>
public class PrintSchemaRequest
{
    public ProjectViewModel Project { get; set; }

    public bool AttachGeneralProjectInformation { get; set; }

    public bool AttachUnitAndChannelSettings { get; set; }

    public bool AttachComponentSettings { get; set; }

    public bool PrintPagination { get; set; }

    public List<SchemaDesignerViewModel> SelectedSchemaDesigners { get; set; }
}
