/*
 * A bag of the unit type groups, unit types, standard units and target project, read by
 * ProjectExplorerUnitListModel to build its menu.
 */
using System.Collections.Generic;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class ProjectExplorerUnitListData
    {
        public IEnumerable<UnitTypeGroupViewModel> UnitTypeGroups { get; set; }
        public IEnumerable<UnitTypeViewModel> UnitTypes { get; set; }
        public IEnumerable<StandardUnitViewModel> StandardUnits { get; set; }
        public ProjectViewModel Project { get; set; }
    }
}
