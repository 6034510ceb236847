/*
 * Looks up one component of the given firmware by matching both Id and Revision.
 */
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;
using System.Linq;

namespace EvveTra.Studio.Queries;

public class ComponentInfoQuery : Query<ComponentInfoViewModel>
{
    public uint Id { get; set; }
    public byte Revision { get; set; }
    public FirmwareViewModel Firmware { get; set; }

    public override void Execute()
    {
        // Result is null when no component matches; SingleOrDefault throws if more than one
        // matches.
        Result = Firmware.Components.SingleOrDefault(x => x.Id == Id && x.Revision == Revision);
    }
}
