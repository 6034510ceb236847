/*
 * Represents one matched system/project unit pair, with change notification on both sides.
 */
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.Features.SendConfiguration
{
    public class MatchingUnitPairViewModel : InfrastructureViewModel
    {
        private MatchUnitsUnitViewModel _systemUnit;
        public MatchUnitsUnitViewModel SystemUnit
        {
            get { return _systemUnit; }
            set { Set(() => SystemUnit, ref _systemUnit, value); }
        }

        private MatchUnitsUnitViewModel _projectUnit;
        public MatchUnitsUnitViewModel ProjectUnit
        {
            get { return _projectUnit; }
            set { Set(() => ProjectUnit, ref _projectUnit, value); }
        }

        public MatchingUnitPairViewModel(MatchUnitsUnitViewModel systemUnit, MatchUnitsUnitViewModel projectUnit)
        {
            SystemUnit = systemUnit;
            // Each unit is marked as not matchable once it joins a pair; undoing this is left to
            // other code.
            systemUnit.AllowMatch = false;
            ProjectUnit = projectUnit;
            projectUnit.AllowMatch = false;
        }
    }

}
