using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Features.CopyPaste.PasteIssues;

namespace EvveTra.Studio.Validators
{
    /// <summary>Marks the channel-selection issues that chose the same channel as another one.</summary>
    public class DuplicateSelectedChannelsValidator
    {
        private readonly ChannelSelectionIssue[] _issues;

        public DuplicateSelectedChannelsValidator(IEnumerable<ChannelSelectionIssue> issues)
        {
            // A snapshot, so the source is enumerated once and not again for every comparison.
            _issues = issues.ToArray();
        }

        public void Validate()
        {
            // Each issue's flag is recomputed. Both issues of a pair are marked, and an issue that
            // is no longer part of a pair is cleared.
            foreach (var issue in _issues)
            {
                var selected = issue.SelectedChannel;
                // An empty Id counts as no choice and is never a duplicate. The same channel needs
                // both Id and ChannelId to match.
                issue.HasDuplicateChannel = selected != null && selected.Id != Guid.Empty && _issues.Any(other =>
                    other != issue && other.SelectedChannel != null &&
                    other.SelectedChannel.Id == selected.Id && other.SelectedChannel.ChannelId == selected.ChannelId);
            }
        }
    }

    /// <summary>Marks the unit-selection issues that chose the same unit as another one.</summary>
    public class DuplicateSelectedUnitsValidator
    {
        private readonly UnitSelectionIssue[] _issues;

        public DuplicateSelectedUnitsValidator(IEnumerable<UnitSelectionIssue> issues)
        {
            _issues = issues.ToArray();
        }

        public void Validate()
        {
            foreach (var issue in _issues)
            {
                var selected = issue.SelectedUnit;
                // Units match on UnitId alone. An empty UnitId is never a duplicate.
                issue.HasDuplicateUnit = selected != null && selected.UnitId != Guid.Empty && _issues.Any(other =>
                    other != issue && other.SelectedUnit != null && other.SelectedUnit.UnitId == selected.UnitId);
            }
        }
    }

    /// <summary>Marks the portal-connection issues that chose the same new signal name on the same portal.</summary>
    public class DuplicateNewPortalSignalNameValidator
    {
        private readonly DuplicatePortalConnectionIssue[] _issues;

        public DuplicateNewPortalSignalNameValidator(IEnumerable<DuplicatePortalConnectionIssue> issues)
        {
            _issues = issues.ToArray();
        }

        public void Validate()
        {
            foreach (var issue in _issues)
            {
                // An empty name is never a duplicate. Portals are matched by name, so two issues
                // without a portal count as the same portal.
                issue.HasDuplicateNewSignalName = !string.IsNullOrEmpty(issue.NewSignalName) && _issues.Any(other =>
                    other != issue && other.PortalNode?.Name == issue.PortalNode?.Name && other.NewSignalName == issue.NewSignalName);
            }
        }
    }
}
