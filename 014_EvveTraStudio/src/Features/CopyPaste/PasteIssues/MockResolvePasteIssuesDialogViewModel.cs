/*
 * Builds a fixed list of sample paste issues in assorted states, with no clipboard or project
 * involved. The list holds a valid channel issue with a selectable choice, one holding a
 * non-selectable choice, and one with no choice. It adds unit issues with their first option
 * picked or flagged as a duplicate. It ends with two portal connection issues, the second flagged
 * for a duplicate new signal name.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Features.CopyPaste.Models;

namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    public class MockResolvePasteIssuesDialogViewModel : ResolvePasteIssuesDialogViewModel
    {
        /// <summary>
        /// Relies on the protected parameterless base constructor, so no paste command, validators
        /// or DoPasteCommand are created and Issues is assigned directly.
        /// </summary>
        public MockResolvePasteIssuesDialogViewModel()
        {
            var missingChannelIssue_1 = new MissingChannelIssue { IsValid = true };
            // First throws if the first channel option has no child that matches the condition.
            missingChannelIssue_1.SelectedChannel = missingChannelIssue_1.ChannelOptions.First().Children.First(x => x.CanBeSelected);

            var missingChannelIssue_2 = new MissingChannelIssue();
            missingChannelIssue_2.SelectedChannel = missingChannelIssue_2.ChannelOptions.First().Children.First(x => !x.CanBeSelected);

            var missingChannelIssue_3 = new MissingChannelIssue();
            var missingUnitIssue_1 = new MissingUnitIssue();
            missingUnitIssue_1.SelectedUnit = missingUnitIssue_1.UnitOptions.First();
            var unitAlreadyPlacedIssue_1 = new UnitAlreadyPlacedIssue();
            unitAlreadyPlacedIssue_1.SelectedUnit = unitAlreadyPlacedIssue_1.UnitOptions.First();
            var missingUnitIssue_2 = new MissingUnitIssue { HasDuplicateUnit = true };
            var duplicatePortalConnectionIssue_1 = new DuplicatePortalConnectionIssue
            {
                ConnectionSignal = new Signal { Name = "Signalen S1" },
                PortalNode = new PortalNode { Name = "Portalen P1" },
            };
            var duplicatePortalConnectionIssue_2 = new DuplicatePortalConnectionIssue
            {
                ConnectionSignal = new Signal { Name = "Signalen S1" },
                PortalNode = new PortalNode { Name = "Portalen P1" },
                HasDuplicateNewSignalName = true
            };

            Issues = new List<IPasteIssue>
            {
                missingChannelIssue_1,
                missingChannelIssue_2,
                missingChannelIssue_3,
                missingUnitIssue_1,
                unitAlreadyPlacedIssue_1,
                missingUnitIssue_2,
                duplicatePortalConnectionIssue_1,
                duplicatePortalConnectionIssue_2,
            };
        }
    }
}
