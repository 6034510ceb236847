/*
 * Keeps the bound RecentProjects list in sync with RecentProjectsManager and opens a chosen entry.
 * Project changes from ProjectManager and node changes from ProjectFileSyncService both trigger
 * Refresh. Refresh queues a full reload on the dispatcher, newest entry first. Opening an entry
 * shows the concurrency-conflict dialog when the project has a concurrency error. Otherwise it
 * sends a cloud message carrying the NodeId or a local message carrying the Path, for another
 * component to handle.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AuthorizationService.Client;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Models;
using EvveTra.Studio.Services;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using FileService.Client;

namespace EvveTra.Studio.ViewModels
{
    public class RecentProjectsViewModel : InfrastructureViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly RecentProjectsManager _recentProjectsManager;
        private readonly ProjectFileSyncService _projectFileSyncService;
        private readonly INodesApi _nodesApi;
        private readonly IUsersApi _usersApi;
        private readonly ProjectManager _projectManager;
        private readonly FileBrowserViewModel _fileBrowserViewModel;
        private readonly IStorageAdapter _storageAdapter;
        private readonly INetworkMonitor _networkMonitor;

        public RecentProjectsViewModel(
            IDialogService dialogService,
            RecentProjectsManager recentProjectsManager,
            INetworkMonitor networkMonitor,
            ProjectFileSyncService projectFileSyncService,
            INodesApi nodesApi,
            IUsersApi usersApi,
            ProjectManager projectManager,
            FileBrowserViewModel fileBrowserViewModel, 
            IStorageAdapter storageAdapter)
        {
            _dialogService = dialogService;
            _recentProjectsManager = recentProjectsManager;
            _networkMonitor = networkMonitor;
            _projectFileSyncService = projectFileSyncService;
            _nodesApi = nodesApi;
            _usersApi = usersApi;
            _projectManager = projectManager;
            _fileBrowserViewModel = fileBrowserViewModel;
            _storageAdapter = storageAdapter;
            
            // Created before the event subscriptions, so a refresh never meets a null collection.
            RecentProjects = new ObservableCollection<RecentProject>();
            SetUpCommands();

            // Both events lead to the same full reload.
            _projectManager.ProjectChanged += ProjectManager_ProjectChanged;
            _projectFileSyncService.NodeChangedEvent += ProjectFileSyncService_NodeChangedEvent;
        }

        private void ProjectFileSyncService_NodeChangedEvent(object sender, NodeChangedEventArgs e)
        {
            Refresh();
        }

        private void ProjectManager_ProjectChanged(object sender, ProjectChangedEventArgs e)
        {
            Refresh();
        }
        
        public ObservableCollection<RecentProject> RecentProjects { get; protected set; }

        public RecentProject SelectedRecentProject { get; set; }

        public ICommand OpenRecentProjectCommand { get; private set; }

        public ICommand ResolveConcurrencyConflictCommand { get; private set; }

        public void Refresh()
        {
            // BeginInvoke queues the reload on the dispatcher thread that owns the bound
            // collection and returns without waiting.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadRecentProjects();
            }));
        }

        public void Initialize()
        {
            Refresh();
        }

        private void LoadRecentProjects()
        {
            // Clearing and refilling rebuilds the whole list instead of merging changes.
            RecentProjects.Clear();

            var loadRecentProjects =
                _recentProjectsManager.GetRecentProjects();

            // Sorted by LastOpenedDateTime, newest first.
            foreach(var recentProject in loadRecentProjects.OrderByDescending(s => s.LastOpenedDateTime))
            {
                RecentProjects.Add(recentProject);
            }
        }

        private void OpenRecentProject(RecentProject project)
        {
            // A command fired with no selection does nothing.
            if (project == null) return;
            // A concurrency error takes precedence, and no open message is sent for that project.
            if (project.HasConcurrencyError)
            {
                OpenResolveConcurrencyConflictsDialog(project);
                return;
            }

            // Cloud projects are identified by NodeId and local ones by Path.
            if (project.IsCloudStorage)
            {
                Messenger.Send(new OpenCloudProjectMessage
                {
                    NodeId = project.NodeId
                });
            }
            else
            {
                Messenger.Send(new OpenLocalProjectMessage
                {
                    ProjectUri = project.Path
                });
            }
        }

        private void SetUpCommands()
        {
            // Both commands take the entry as their parameter; the second goes straight to the
            // conflict dialog.
            OpenRecentProjectCommand = new RelayCommand<RecentProject>(OpenRecentProject);
            ResolveConcurrencyConflictCommand = new RelayCommand<RecentProject>(OpenResolveConcurrencyConflictsDialog);
        }

        private void OpenResolveConcurrencyConflictsDialog(RecentProject recentProject)
        {
            // The dialog view model gets this class's service dependencies along with the entry.
            _dialogService.ShowDialog(
                new ConcurrencyConflictResolverDialogViewModel(
                    recentProject, 
                    _nodesApi, 
                    _usersApi,
                    _projectManager,
                    _networkMonitor,
                    _projectFileSyncService, 
                    _fileBrowserViewModel, 
                    _dialogService, 
                    _storageAdapter,
                    _recentProjectsManager),
                false);
        }

    }
}
