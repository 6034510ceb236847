/*
 * Empty class that RemoveChannelGroup sends through the messenger; it carries no data.
 */
namespace EvveTra.Studio.Models.FirmwareManager;

public class ChannelGroupRemovedMessage
{
}
