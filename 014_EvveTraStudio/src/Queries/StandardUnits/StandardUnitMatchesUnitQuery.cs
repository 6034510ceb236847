/*
 * Checks whether a unit's hardware support matches a standard unit. The unit-level check runs
 * first, and the && skips the channel check when it fails. At unit level, each hardware entry of
 * the unit must have exactly one entry on the standard unit with the same IsSupported value,
 * unless the standard unit's match settings exclude that hardware type. At channel level, every
 * channel of the unit needs one standard-unit channel with the same channel group and number, and
 * every hardware entry on that channel must match the same way. Entries that exist only on the
 * standard unit are never checked, and the exclusions do not apply to channels.
 */
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries.StandardUnits
{
    public class StandardUnitMatchesUnitQuery : Query<StandardUnitMatchesUnitQueryResult>
    {
        public StandardUnitMatchesUnitRequest Request { get; set; }

        public override void Execute()
        {
            Result = new StandardUnitMatchesUnitQueryResult
            {
                StandardUnitMatchesUnit = UnitHardwareMatches()
                                            && ChannelHardwareMatches()
            };
        }

        private bool ChannelHardwareMatches()
        {
            // This is a copy of the standard unit's collection, so the channel groups added below
            // do not stay on its model after the query.
            var cgs = Request.StandardUnit.Model.Unit.UnitChannelGroups.ToList();
            var standardUnitModelUnit = Request.StandardUnit.Model.Unit;
            // The clone carries the standard unit and its variant number. The added channel groups
            // are built against it instead of against the model's unit.
            var clone = (Unit)standardUnitModelUnit.Clone();
            clone.StandardUnit = Request.StandardUnit.Model;
            clone.StandardUnitVariantNumber = Request.StandardUnit.VariantNumber;

            // Some channel groups of the unit type may have no group on the standard unit's model.
            // For example, if the type has groups A and B and the model has only A, a new B group
            // is added so the unit's B channels can still be matched.
            var missingSuCgs = Request.StandardUnit.UnitType.ChannelGroups
                .Where(cg => !Request.StandardUnit.Model.Unit.UnitChannelGroups.Select(ucg => ucg.ChannelGroupId).Contains(cg.Id))
                .ToArray();

            foreach (var cg in missingSuCgs)
            {
                cgs.Add(new UnitChannelGroup(cg, clone));
            }

            foreach (var channel in Request.Unit.ChannelGroups.SelectMany(cg => cg.Channels))
            {
                // Need to compare the UnitChannelGroup's ChannelGroupId as we could be comparing between different UCG id's.
                var suChannel = cgs.SelectMany(ucg => ucg.Channels)
                    .SingleOrDefault(c => { return c.UnitChannelGroup.ChannelGroupId == channel.UnitChannelGroup.ChannelGroupId && c.Number == channel.Number; });

                // A unit channel with no counterpart fails the whole match.
                if (suChannel == null) 
                    return false;

                foreach (var support in channel.HardwareSupport)
                {
                    // SingleOrDefault throws when a channel lists the same hardware type twice. A
                    // missing entry or a different IsSupported value fails the match.
                    var suSupport = suChannel.HardwareSupport.SingleOrDefault(x => x.HardwareType.Id == support.HardwareTypeId);

                    if (suSupport == null || suSupport.IsSupported != support.IsSupported)
                        return false;
                }
            }

            return true;
        }

        private bool UnitHardwareMatches()
        {
            foreach (var support in Request.Unit.HardwareSupport)
            {
                // Excluded hardware types are skipped here only. The channel check above does not
                // consult these settings.
                var exclude = Request.StandardUnit.Model.HardwareMatchSettings.Any(x => x.HardwareTypeId == (long)(ulong)support.HardwareTypeId && x.ExcludeInMatch);

                if (!exclude)
                {
                    var suSupport = Request.StandardUnit.Model.Unit.HardwareSupport.SingleOrDefault(x => x.HardwareType.Id == support.HardwareTypeId);

                    if (suSupport == null || suSupport.IsSupported != support.IsSupported)
                        return false;
                }
            }

            return true;
        }
    }
}
