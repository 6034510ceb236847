/*
 * Gathers every kind of paste issue for a clipboard schema and target project. It runs five issue
 * queries in turn, each given the same ClipboardSchema and Project, and appends their results to
 * one list. The order is: missing channels, already placed channels, missing units, already placed
 * units, then duplicate portal connections.
 */
using System.Collections.Generic;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    public class PasteIssuesQuery : Query<List<IPasteIssue>>
    {
        public ClipboardSchema ClipboardSchema { get; set; }
        public ProjectViewModel Project { get; set; }

        public PasteIssuesQuery()
        {
            // The list is created here so that Execute only appends to it. Calling Execute twice
            // on one instance adds each issue again.
            Result = new List<IPasteIssue>();
        }

        public override void Execute()
        {
            Result.AddRange(ExecuteQuery(new MissingChannelsIssuesQuery
            {
                ClipboardSchema = ClipboardSchema,
                Project = Project
            }));

            Result.AddRange(ExecuteQuery(new AlreadyPlacedChannelIssuesQuery
            {
                ClipboardSchema = ClipboardSchema,
                Project = Project
            }));

            Result.AddRange(
                ExecuteQuery(new MissingUnitsIssuesQuery
                {
                    ClipboardSchema = ClipboardSchema,
                    Project = Project
                }));

            Result.AddRange(
                ExecuteQuery(new AlreadyPlacedUnitIssuesQuery
                {
                    ClipboardSchema = ClipboardSchema,
                    Project = Project
                }));

            Result.AddRange(ExecuteQuery(new DuplicatePortalConnectionIssuesQuery
            {
                ClipboardSchema = ClipboardSchema,
                Project = Project
            }));
        }
    }
}
