/*
 * Builds the menu tree for adding units to a project. Groups come first in Index order, each
 * holding its unit types. After them come the unit types that have no known group. Each unit type
 * offers a fully equipped entry, followed by its standard units that can be added to projects.
 * Only the leaf entries act: they run AddUnitToProjectCommand, select the new unit in the property
 * grid and ask the component toolbox to refresh.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EvveTra.Studio.Commands.Units;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Messages;
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core.Commands;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class ProjectExplorerUnitListModel 
    {
        public ObservableCollection<UnitTypeBaseListItem> UnitTypes { get; set; } 
        /// <summary>
        /// Computed on each read from the top-level list, so an empty menu gives false.
        /// </summary>
        public bool IsEnabled => UnitTypes.Any(); 

        public ProjectExplorerUnitListModel()
        {
            UnitTypes=new ObservableCollection<UnitTypeBaseListItem>();
        }

        /// <summary>
        /// The groups in index order, each with its unit types, then the unit types of no group.
        /// A unit type offers the fully equipped unit and its standard units addable in projects.
        /// </summary>
        public ProjectExplorerUnitListModel(ProjectExplorerUnitListData data) : this()
        {
            // Null unit types count as empty. The array is materialized because it is filtered
            // once for each group and again for the ungrouped pass.
            var unitTypes = data.UnitTypes?.ToArray() ?? new UnitTypeViewModel[0];

            foreach (var group in (data.UnitTypeGroups ?? Enumerable.Empty<UnitTypeGroupViewModel>()).OrderBy(g => g.Index))
            {
                var groupItem = new UnitTypeGroupListItem { Name = group.Name };
                foreach (var unitType in unitTypes.Where(u => u.IsInGroupId == group.Id))
                {
                    groupItem.SubMenuItems.Add(CreateUnitTypeItem(unitType, data));
                }

                UnitTypes.Add(groupItem);
            }

            var groupIds = (data.UnitTypeGroups ?? Enumerable.Empty<UnitTypeGroupViewModel>()).Select(g => g.Id).ToArray();
            // With groups {1, 2}, a type with IsInGroupId 3 or no group id is listed at the top
            // level after all the groups, so it is never dropped.
            foreach (var unitType in unitTypes.Where(u => !u.IsInGroupId.HasValue || !groupIds.Contains(u.IsInGroupId.Value)))
            {
                UnitTypes.Add(CreateUnitTypeItem(unitType, data));
            }
        }

        private static UnitTypeListItem CreateUnitTypeItem(UnitTypeViewModel unitType, ProjectExplorerUnitListData data)
        {
            var item = new UnitTypeListItem { Name = unitType.Name };
            // The fully equipped entry always comes first, before any standard unit of the same
            // type.
            item.SubMenuItems.Add(new FullyEquippedUnitListItem
            {
                Name = ProjectExplorerRes.AddFullyEquippedUnitLabelText,
                UnitType = unitType,
                Project = data.Project
            });

            // A null StandardUnits counts as empty. Only standard units that are addable in
            // projects and whose UnitType Id equals this type's Id are listed.
            foreach (var standardUnit in (data.StandardUnits ?? Enumerable.Empty<StandardUnitViewModel>())
                         .Where(s => s.AddableInProjects && s.UnitType?.Id == unitType.Id))
            {
                item.SubMenuItems.Add(new StandardUnitListItem
                {
                    Name = string.IsNullOrEmpty(standardUnit.ModelName) ? standardUnit.DisplayName : standardUnit.ModelName,
                    StandardUnit = standardUnit,
                    Project = data.Project
                });
            }

            return item;
        }

        public abstract class UnitTypeBaseListItem
        {
            public string Name { get; set; }

            protected UnitTypeBaseListItem()
            {
                
            }
        }
        
        
        public class UnitTypeGroupListItem: UnitTypeBaseListItem
        {
            public ObservableCollection<UnitTypeListItem> SubMenuItems { get; set; }
            public ICommand AddToProjectCommand { get; protected set; }

            public UnitTypeGroupListItem()
            {
                SubMenuItems=new ObservableCollection<UnitTypeListItem>();
                // The group-level command does nothing and is always executable. Adding happens
                // only on the leaf items.
                AddToProjectCommand = new RelayCommand(() => { }, () => true);
            }
        }

        
        public class UnitTypeListItem: UnitTypeBaseListItem
        {
            public ObservableCollection<UnitSubMenuItem> SubMenuItems { get; set; }
            public ICommand AddToProjectCommand { get; protected set; }

            public UnitTypeListItem()
            {
                // Like the group command, this one does nothing and is always executable.
                AddToProjectCommand = new RelayCommand(() => { }, () => true);
                SubMenuItems=new  ObservableCollection<UnitSubMenuItem>();
            }
        }

        
        /// <summary>
        /// InfrastructureViewModel provides the Command and SendMessage calls that the leaf items
        /// use to add a unit and notify other views.
        /// </summary>
        public abstract class UnitSubMenuItem : InfrastructureViewModel
        {
            public string Name { get; set; }
            public ICommand AddToProjectCommand { get; protected set; }
        }

        
        public class FullyEquippedUnitListItem : UnitSubMenuItem
        {
            public UnitTypeViewModel UnitType { get; set; }
            public ProjectViewModel Project { get; set; }
            public FullyEquippedUnitListItem()
            {
                CreateAddToProjectCommand();
            }

            private void CreateAddToProjectCommand()
            {
                // UnitType and Project are read only when the command runs, so values set by an
                // object initializer after construction are the ones used.
                AddToProjectCommand = new RelayCommand(AddToProject);
            }

            private void AddToProject()
            {
                // The request names a unit type, and the unit the command returns is sent on to
                // the property grid.
                var unit = Command(new AddUnitToProjectCommand()
                {
                    Request = new AddUnitToProjectRequest()
                    {
                        UnitType = UnitType,
                        Project = Project
                    }
                });
              
                // The property grid is told to select the new unit first, and then the component
                // toolbox is asked to refresh.
                SendMessage(new SelectInPropertyGridMessage { Item = unit});
                SendMessage(new RefreshComponentToolboxMessage());

            }
        }
        
        
        public class StandardUnitListItem : UnitSubMenuItem
        {
            public StandardUnitViewModel StandardUnit { get; set; }
            public ProjectViewModel Project { get; set; }

            public StandardUnitListItem()
            {
                CreateAddToProjectCommand();
            }

            private void CreateAddToProjectCommand()
            {
                AddToProjectCommand = new RelayCommand(AddToProject, () => true);
            }

            private void AddToProject()
            {
                // Differs from the fully equipped entry only in that the request carries the
                // StandardUnit instead of a UnitType.
                var unit = Command(new AddUnitToProjectCommand()
                {
                    Request = new AddUnitToProjectRequest()
                    {
                        StandardUnit = StandardUnit,
                        Project= Project
                    }
                });

                SendMessage(new SelectInPropertyGridMessage { Item = unit });
                SendMessage(new RefreshComponentToolboxMessage());
            }
        }

    }
}
