using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    /// <summary>
    /// The project explorer tool window: the project's units (with their channel groups) and the
    /// portal collection, in that order; selecting an item shows it in the property editor.
    /// </summary>
    public class ProjectExplorerViewModel : SelectorToolWindowViewModel
    {
        public const string ToolContentId = "ProjectExplorerTool";

        private readonly IFirmwareManager _firmwareManager;
        private readonly ProjectManager _projectManager;
        private readonly PortalCollectionViewModel _portals = new PortalCollectionViewModel();
        private ProjectViewModel _project;

        public ProjectExplorerViewModel(ProjectViewModel project, IFirmwareManager firmwareManager,
            FirmwareExportService firmwareExportService, ProjectManager projectManager)
        {
            _firmwareManager = firmwareManager;
            _projectManager = projectManager;
            FirmwareExportService = firmwareExportService;
            TreeSource = new ObservableCollection<object>();
            Project = project;
            RegisterMessage<StandardUnitCreatedMessage>(_ => RefreshUnitList());
        }

        /// <summary>The "add unit" menu: the unit types and standard units of the project's firmware.</summary>
        public ProjectExplorerUnitListModel UnitList { get; private set; } = new ProjectExplorerUnitListModel();

        public FirmwareExportService FirmwareExportService { get; }

        /// <summary>
        /// The tree's items: one per unit, then the portal collection. Rebuilt when the project
        /// or its units change.
        /// </summary>
        public ObservableCollection<object> TreeSource { get; }

        public ObservableCollection<object> ProjectExplorerItems => TreeSource;

        public ProjectViewModel Project
        {
            get { return _project; }
            set
            {
                if (_project == value)
                {
                    return;
                }

                if (_project?.Units != null)
                {
                    _project.Units.CollectionChanged -= Units_CollectionChanged;
                }

                _project = value;

                if (_project?.Units != null)
                {
                    _project.Units.CollectionChanged += Units_CollectionChanged;
                }

                _portals.Project = _project;
                RefreshUnitList();
                RefreshTree();
                RaisePropertyChanged(() => Project);
            }
        }

        public event Action<UnitViewModel> SaveStandardUnitRequested;

        public void OnSaveStandardUnitRequested(UnitViewModel unit)
        {
            SaveStandardUnitRequested?.Invoke(unit);
        }

        public void Init()
        {
            Title = ProjectExplorerRes.HeaderText;
            ContentId = ToolContentId;
        }

        /// <summary>
        /// Shows the unit's node in the designer of the schema it is placed in, selected.
        /// </summary>
        public void FindUnitInSchema(UnitViewModel unit)
        {
            if (unit?.UnitNode == null)
            {
                return;
            }

            BringNodeIntoView(unit.UnitNode);
        }

        /// <summary>
        /// Shows the channel's placed node (in or out) in the designer of its schema, selected.
        /// </summary>
        public void FindChannelInSchema(ViewModelBase channel)
        {
            if (channel is ChannelViewModel channelViewModel && channelViewModel.PlacedChannelNode != null)
            {
                BringNodeIntoView(channelViewModel.PlacedChannelNode);
            }
        }

        private void BringNodeIntoView(SchemaNodeViewModel node)
        {
            var designer = Project?.SchemaDesigners?
                .FirstOrDefault(sd => sd.Schema != null && sd.Schema.SchemaNodes.Contains(node));

            designer?.BringIntoView(node, true, true, true);
        }

        private void Units_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshTree();
        }

        private void RefreshUnitList()
        {
            var firmware = _project?.CurrentFirmware;
            UnitList = firmware == null
                ? new ProjectExplorerUnitListModel()
                : new ProjectExplorerUnitListModel(new ProjectExplorerUnitListData
                {
                    UnitTypeGroups = firmware.UnitTypeGroups,
                    UnitTypes = firmware.UnitTypes,
                    StandardUnits = firmware.StandardUnits,
                    Project = _project
                });
            RaisePropertyChanged(() => UnitList);
        }

        private void RefreshTree()
        {
            TreeSource.Clear();

            if (_project == null)
            {
                return;
            }

            foreach (var unit in _project.Units)
            {
                TreeSource.Add(unit);
            }

            TreeSource.Add(_portals);
        }
    }
}
