/*
 * Empty message sent after a new standard unit is saved.
 */
namespace EvveTra.Studio.Features.ProjectExplorer;

public class StandardUnitCreatedMessage
{
}
