/*
 * A unit-selection paste issue whose description is built from a localized format string and the
 * name of the unit being pasted; state comes from the base constructor.
 */
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.CopyPaste.PasteIssues;

public class MissingUnitIssue : UnitSelectionIssue
{
    /// <summary>
    /// UnitToPaste.UnitName is the only argument passed to the format string.
    /// </summary>
    public override string Description => string.Format(ResolvePasteIssuesDialogRes.MissingUnitIssue_DescriptionFormat, UnitToPaste.UnitName);

    public MissingUnitIssue()
    {
    }

    public MissingUnitIssue(UnitNode unitToPaste, ClipboardSchema clipboardSchema, ProjectViewModel project) : base(unitToPaste, clipboardSchema, project)
    {
    }
}
