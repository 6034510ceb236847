using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.SendConfiguration
{
    public class UnitHardwareConflictQuery
    {
        public Unit ProjectUnit { get; }
        public Unit SystemUnit { get; }
        public ProjectViewModel Project { get; }

        public UnitHardwareConflictQuery(Unit projectUnit, Unit systemUnit, ProjectViewModel project)
        {
            ProjectUnit = projectUnit;
            SystemUnit = systemUnit;
            Project = project;
        }
    }

    /// <summary>
    /// A project unit conflicts with a unit on the bus when one of its physical channels uses a
    /// hardware type that the same channel of the bus unit is not fitted with.
    /// </summary>
    public class UnitHardwareConflictQueryHandler : Query<UnitHardwareConflictViewModel>
    {
        private readonly UnitHardwareConflictQuery _query;

        public UnitHardwareConflictQueryHandler(UnitHardwareConflictQuery query)
        {
            _query = query;
        }

        public override void Execute()
        {
            var result = new UnitHardwareConflictViewModel(_query.ProjectUnit, _query.SystemUnit);
            // The project unit is found by its model. When the project has no view model for it,
            // the result is returned with no conflicts.
            var projectUnit = _query.Project.Units.FirstOrDefault(u => u.Model == _query.ProjectUnit);
            if (projectUnit != null)
            {
                var projectChannels = projectUnit.GetPhysicalChannelsGroup().Channels.ToList();
                var systemChannels = _query.SystemUnit.GetPhysicalsChannelsGroup().Channels;

                // Channels are paired by position, so channel i is only compared with channel i.
                // Extra channels on the longer side are never checked.
                for (var i = 0; i < projectChannels.Count && i < systemChannels.Count; i++)
                {
                    var conflict = new ChannelHardwareConflictViewModel(projectChannels[i]);
                    // Only hardware the project channel supports can conflict. A hardware type
                    // that is missing from the bus channel's list counts as not fitted.
                    foreach (var hardwareSupport in projectChannels[i].HardwareSupport.Where(h => h.IsSupported))
                    {
                        var systemSupport = systemChannels[i].HardwareSupport.FirstOrDefault(h => h.HardwareType.Id == hardwareSupport.HardwareTypeId);
                        if (systemSupport == null || !systemSupport.IsSupported)
                        {
                            conflict.ConflictingHardwareSupport.Add(hardwareSupport);
                        }
                    }

                    // Channels without conflicts are left out, so HasConflicts is true only when
                    // at least one channel conflicts.
                    if (conflict.ConflictingHardwareSupport.Any())
                    {
                        result.ChannelConflicts.Add(conflict);
                    }
                }
            }

            Result = result;
        }
    }

    public class UnitHardwareConflictViewModel
    {
        public Unit ProjectUnit { get; }
        public Unit SystemUnit { get; }
        public List<ChannelHardwareConflictViewModel> ChannelConflicts { get; } = new List<ChannelHardwareConflictViewModel>();
        public bool HasConflicts => ChannelConflicts.Any();

        public UnitHardwareConflictViewModel(Unit projectUnit, Unit systemUnit)
        {
            ProjectUnit = projectUnit;
            SystemUnit = systemUnit;
        }
    }
}
