/*
 * Describes a paste issue for a unit that is already placed, formatting a localized message with
 * the unit's name; all state comes from UnitSelectionIssue.
 */
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.CopyPaste.PasteIssues;

public class UnitAlreadyPlacedIssue : UnitSelectionIssue
{
    public override string Description
    {
        get
        {
            return string.Format(ResolvePasteIssuesDialogRes.UnitAlreadyPlacedIssue_DescriptionFormat, UnitToPaste.UnitName);
        }
    }

    public UnitAlreadyPlacedIssue() { }
    /// <summary>
    /// Passes all arguments unchanged to the base constructor, since this class adds no fields.
    /// </summary>
    public UnitAlreadyPlacedIssue(UnitNode unitToPaste, ClipboardSchema clipboardSchema, ProjectViewModel project) : base(unitToPaste, clipboardSchema, project) { }
}
