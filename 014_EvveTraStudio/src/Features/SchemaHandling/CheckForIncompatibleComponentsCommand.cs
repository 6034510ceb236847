/*
 * Rejects a set of components when any of them forms an incompatible pair with a component already
 * in the project's schemas. It does this by throwing ContainsIncompatibleComponentException, whose
 * message carries the newest firmware revision of component model 1030. AreCompatible decides each
 * pair, reading a unit id from channel or unit nodes and an id and revision from plain component
 * nodes.
 */
using System;
using System.Collections.Generic;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using System.Linq;
using EvveTra.Studio.Model.Resources;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.SchemaHandling
{
    internal class ContainsIncompatibleComponentException(string message) : Exception(message);

    public class CheckForIncompatibleComponentsCommand(IEnumerable<ComponentNode> componentsToCheck, ProjectViewModel projectVm)
    {
        public IEnumerable<ComponentNode> ComponentsToCheck { get; set; } = componentsToCheck;
        public ProjectViewModel ProjectVm { get; set; } = projectVm;
    }

    public class CheckForIncompatibleComponentsCommandHandler : Command
    {
        private readonly CheckForIncompatibleComponentsCommand _command;

        public CheckForIncompatibleComponentsCommandHandler(CheckForIncompatibleComponentsCommand command)
        {

            _command = command;
        }

        public override void Execute()
        {
            var componentsInSchema = _command.ProjectVm.Project.Schemas.SelectMany(s => s.SchemaItems.OfType<ComponentNode>()).ToArray();

            // One incompatible pair among all combinations is enough to throw; if the schemas hold
            // no components, All is true for every candidate and nothing is thrown.
            if (_command.ComponentsToCheck.Any(component => !componentsInSchema.All(component2 => AreCompatible(component, component2))))
            {
                // Picks the highest revision among firmware models with id 1030, or 0 if the
                // firmware has none.
                var incompatibleComponentRevision = _command.ProjectVm.CurrentFirmware.Components.Where(model => model.Id == 1030).OrderBy(model => model.Revision).LastOrDefault()?.Revision ?? 0;
                throw new ContainsIncompatibleComponentException(string.Format(GeneralRes.IncompatibleComponentsUnitFuseComponentRev1Connect, incompatibleComponentRevision));
            }
        }

        private static bool AreCompatible(ComponentNode c1, ComponentNode c2)
        {
            ulong unitId = 0;
            ulong compId = 0;
            byte compRev = 0;

            if (c1.GetType() == typeof(ChannelNode))
            {
                unitId = GetUnitIdFromChannelNode(c1 as ChannelNode);
            }
            else if (c1.GetType() == typeof(ComponentNode))
            {
                compRev = c1.Info.Revision;
                compId = c1.Info.Id;
            }
            else if (c1.GetType() == typeof(UnitNode))
            {
                if (c1 is UnitNode u)
                {
                    unitId = u.Info.Id;
                }
            }

            // Values read from the second node overwrite those from the first, so a channel or
            // unit node paired with a plain component node yields both a unit id and a component
            // id and revision, in either order.
            if (c2.GetType() == typeof(ChannelNode))
            {
                unitId = GetUnitIdFromChannelNode(c2 as ChannelNode);
            }
            else if (c2.GetType() == typeof(ComponentNode))
            {
                compRev = c2.Info.Revision;
                compId = c2.Info.Id;
            }
            else if (c2.GetType() == typeof(UnitNode))
            {
                if (c2 is UnitNode u)
                {
                    unitId = u.Info.Id;
                }
            }

            // The pair is incompatible only when unit id 8198, component id 1030 and revision 1
            // all occur together; two plain component nodes never meet this, because the unit id
            // stays 0.
            return unitId != 8198 || compId != 1030 || compRev != 1;
        }

        private static ulong GetUnitIdFromChannelNode(ChannelNode? channelNode)
        {
            return channelNode is not null ? channelNode.Channel.UnitChannelGroup.Unit.UnitNode.Info.Id : 0;
        }
    }
}
