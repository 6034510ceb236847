/*
 * Backs the portals node of the project explorer tree. It exposes the project's portals as a
 * fresh, name-sorted collection of wrappers, along with a count, a label holding that count and a
 * command that adds a portal. It subscribes to the project's portal collection, so any add or
 * removal re-raises change notification for the list, the count and the label. A created portal
 * goes through that same path.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core.Commands;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class PortalCollectionViewModel : ViewModelBase
    {
        private ProjectViewModel _project;

        public ProjectViewModel Project
        {
            get { return _project; }
            set
            {
                // Assigning the same project again does nothing, so no notification is raised and
                // no extra subscription is made.
                if (_project == value)
                    return;

                _project = value;
                RaisePropertyChanged(() => Project);
                RaisePropertyChanged(() => Portals);

                RefreshProjectDependencies();
            }
        }

        private bool _isExpanded;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;

                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }

        /// <summary>
        /// Each read builds a new collection, so a bound view gets a rebuilt list after every
        /// Portals notification rather than item-by-item updates. With no project the collection is
        /// empty.
        /// </summary>
        public ObservableCollection<PortalViewModel> Portals
        {
            get
            {
                if (Project != null)
                {
                    var portal = new ObservableCollection<PortalViewModel>(
                        from p in Project.Portals.OrderBy(p => p.Name) select new PortalViewModel(p));
                    return portal;
                }

                return new ObservableCollection<PortalViewModel>();
            }
        }

        /// <summary>
        /// The count comes from rebuilding the whole Portals collection, and it is zero when no
        /// project is set.
        /// </summary>
        public int NumberOfPortals
        {
            get { return Portals.Count; }
        }

        public string NumberOfPortalsText
        {
            get { return $"{ProjectExplorerRes.NumberOfPortalsText}: {NumberOfPortals}"; }
        }

        public PortalCollectionViewModel()
        {
            IsExpanded = false;
        }

        public PortalCollectionViewModel(ProjectViewModel project) : this()
        {
            Project = project;
            RefreshProjectDependencies();
        }

        /// <summary>
        /// Raises all three derived properties so that a bound view refreshes after the project is
        /// assigned.
        /// </summary>
        private void RefreshProjectDependencies()
        {
            if (Project != null) 
                  Project.Portals.CollectionChanged += Portals_CollectionChanged;

            RaisePropertyChanged(() => Portals);
            RaisePropertyChanged(() => NumberOfPortals);
            RaisePropertyChanged(() => NumberOfPortalsText);
        }

        private void Portals_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RaisePropertyChanged(() => Portals);
            RaisePropertyChanged(() => NumberOfPortals);
            RaisePropertyChanged(() => NumberOfPortalsText);
        }

        #region Commands

        private RelayCommand _createNewPortalCommand;
        public System.Windows.Input.ICommand CreateNewPortalCommand
        {
            get
            {
                // The command is created on the first read, and it can execute only while a
                // project is set.
                return _createNewPortalCommand ??
                    (_createNewPortalCommand = new RelayCommand(CreateNewPortal, () => Project != null));
            }
        }

        /// <summary>
        /// The project supplies both the portal's name and its default schema designer. Adding the
        /// portal to Project.Portals fires the collection handler above, which refreshes the list,
        /// the count and the label. Project must be set, and the command's can-execute check
        /// ensures this.
        /// </summary>
        public void CreateNewPortal()
        {
            var portalInfo = new PortalInfo(Project.GetNewPortalName());
            var portal = new PortalInfoViewModel(Project.DefaultSchemaDesigner, portalInfo, false);
            Project.Portals.Add(portal);
        }
        #endregion
    }
}
