using System;

namespace EvveTra.Studio.Messages;

/// <summary>
/// Asks the main window to open a cloud project: the given node, or the file browser without one.
/// </summary>
public class OpenCloudProjectMessage
{
    public Guid? NodeId { get; set; }
}
