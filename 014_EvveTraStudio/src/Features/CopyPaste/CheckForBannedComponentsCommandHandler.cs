/*
 * Rejects a set of components when any of them is on a banned list kept in application settings,
 * by throwing an exception whose message lists the offending names. The components come from the
 * command object passed to the constructor. When its IgnoreComponentsInSchema flag is set, a
 * banned component is let through if its id already occurs in any schema of the project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.Model;
using EvveTra.Studio.Properties;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.CopyPaste
{
    public class CheckForBannedComponentsCommandHandler : Command
    {
        private readonly CheckForBannedComponentsCommand _command;

        public CheckForBannedComponentsCommandHandler(CheckForBannedComponentsCommand command)
        {
            _command = command;
        }

        public override void Execute()
        {
            // The setting is a comma-separated list of ids, and each entry must equal an id
            // written in uppercase hex with no prefix, so id 255 matches only "FF".
            string[] bannedComponentIds = Settings.Default.BannedComponentsComponentInfoCSV.Split(',').ToArray();
            var componentsSchema = _command.ComponentsToCheck.Where(c => bannedComponentIds.Contains(c.Info.Id.ToString("X"))).ToArray();
            List<string> bannedComponents = new List<string>();
            if (_command.IgnoreComponentsInSchema)
            {
                var componentsInSchema =  _command.ProjectVm.Project.Schemas.SelectMany(s => s.SchemaItems.OfType<ComponentNode>()).ToArray();
                foreach (ComponentNode bannedComponent in componentsSchema)
                {
                    ComponentNode componentInSchema =
                        componentsInSchema.FirstOrDefault(x => x.Info.Id == bannedComponent.Info.Id);
                    if (componentInSchema is null)
                    {
                        bannedComponents.Add(bannedComponent.Info.Name);
                    }
                }
            }
            else
            {
                bannedComponents.AddRange(componentsSchema.Select(x=> x.Info.Name));
            }
            
            // With nothing left to report the method returns quietly; otherwise the names are
            // joined one per line into the exception message.
            if(!bannedComponents.Any())
                return;
            throw new ContainsBannedComponentException(
                string.Format(DoPasteClipboardSchemaItemsCommandResources.ContainsBannedComponentException_MessageFormat,
                    string.Join("\n", bannedComponents.ToArray())));
        }
    }
}
