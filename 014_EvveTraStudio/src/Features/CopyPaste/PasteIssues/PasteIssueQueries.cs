using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    /// <summary>Copied channels whose channel is not in the project.</summary>
    public class MissingChannelsIssuesQuery : Query<IEnumerable<IPasteIssue>>
    {
        public ClipboardSchema ClipboardSchema { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            // Each copied channel is looked up by both id and guid; a null result makes it
            // missing.
            Result = ClipboardSchema.Channels
                .Where(c => ExecuteQuery(new ChannelQuery { Id = c.ChannelId, Guid = c.ChannelGuid, Project = Project }) == null)
                .Select(c => new MissingChannelIssue(c, ClipboardSchema, Project))
                .ToArray();
        }
    }

    /// <summary>Copied channels whose channel is in the project and already placed.</summary>
    public class AlreadyPlacedChannelIssuesQuery : Query<IEnumerable<IPasteIssue>>
    {
        public ClipboardSchema ClipboardSchema { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            // A copied channel gives an issue here when the placement query returns true for it.
            Result = ClipboardSchema.Channels
                .Where(c => ExecuteQuery(new IsChannelPlacedQuery { ChannelId = c.ChannelId, ChannelGuid = c.ChannelGuid, Project = Project }))
                .Select(c => new ChannelAlreadyPlacedIssue(c, ClipboardSchema, Project))
                .ToArray();
        }
    }

    /// <summary>Copied units whose unit is not in the project.</summary>
    public class MissingUnitsIssuesQuery : Query<IEnumerable<IPasteIssue>>
    {
        public ClipboardSchema ClipboardSchema { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            Result = ClipboardSchema.Units
                .Where(u => ExecuteQuery(new UnitQuery { Guid = u.UnitGuid, Project = Project }) == null)
                .Select(u => new MissingUnitIssue(u, ClipboardSchema, Project))
                .ToArray();
        }
    }

    /// <summary>Copied units whose unit is in the project and already placed.</summary>
    public class AlreadyPlacedUnitIssuesQuery : Query<IEnumerable<IPasteIssue>>
    {
        public ClipboardSchema ClipboardSchema { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            Result = ClipboardSchema.Units
                .Where(u => ExecuteQuery(new IsUnitPlacedQuery { UnitGuid = u.UnitGuid, Project = Project }))
                .Select(u => new UnitAlreadyPlacedIssue(u, ClipboardSchema, Project))
                .ToArray();
        }
    }

    /// <summary>
    /// Copied connections into a portal signal that, on the project's portal of the same name,
    /// already has an input connection.
    /// </summary>
    public class DuplicatePortalConnectionIssuesQuery : Query<IEnumerable<IPasteIssue>>
    {
        public ClipboardSchema ClipboardSchema { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            var issues = new List<IPasteIssue>();
            foreach (var connection in ClipboardSchema.Connections)
            {
                // Connections that do not end at a copied portal, or have no end signal, are
                // skipped.
                var portal = ClipboardSchema.Portals.FirstOrDefault(p => p.Guid == connection.EndNodeId);
                if (portal == null || connection.EndSignal == null)
                {
                    continue;
                }

                // The project portal is found by name, not by Guid; with several of one name the
                // first is used.
                var projectPortal = Project.Portals.FirstOrDefault(p => p.Name == portal.Name);
                // A missing project portal or portal list gives false; otherwise the signal
                // clashes when any input signal of that name in any of its portals already has a
                // connection.
                var hasInput = projectPortal?.Portals != null && projectPortal.Portals
                    .SelectMany(p => p.InputSignals)
                    .Any(s => s.Name == connection.EndSignal.Name && s.Connections.Any());
                if (hasInput)
                {
                    // One issue per clashing connection, so two copied connections into one signal
                    // give two issues.
                    issues.Add(new DuplicatePortalConnectionIssue(connection.EndSignal, portal, projectPortal, Project));
                }
            }

            Result = issues;
        }
    }
}
