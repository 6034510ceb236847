/*
 * Drives the start page. It builds and owns the child view models for firmware selection, release
 * notes and recent projects, and it lists recovered projects found in temporary storage. Refresh
 * reloads recent projects, the recovered list and the release notes. It runs from Initialize and
 * again each time the project manager reports a project change. A FirmwareUpgradedMessage from the
 * event aggregator sets a banner text. New and open project commands only send messages through
 * Messenger, while the recovered-project commands copy or delete files directly and then update
 * the lists.
 */
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Models;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Infrastructure.Abstractions;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using FileService.Client;
using NotificationService.Client;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AuthorizationService.Client;

namespace EvveTra.Studio.ViewModels
{
    public class StartPageViewModel : InfrastructureViewModel
    {
        private readonly IDialogService _dialogService;

        private readonly RecentProjectsManager _recentProjectsManager;

        private readonly RecoveredProjectsManager _recoveredProjectsManager;

        private readonly FileBrowserViewModel _fileBrowserViewModel;

        private readonly ProjectFileSyncService _projectFileSyncService;

        private readonly ProjectManager _projectManager;

        private readonly IEventAggregator _eventAggregator;
        
        private readonly IStorageAdapter _storageAdapter;

        /// <summary>
        /// System name handed to ReleaseNotesViewModel to pick which release notes it loads.
        /// </summary>
        private const string _releaseNoteSystemString = "Studio";

        public RecentProjectsViewModel RecentProjectsVm
        {
            get;
            protected set;
        }
        public ObservableCollection<RecoveredProject> RecoveredProjects
        {
            get;
            protected set;
        }

        public RecentProject SelectedRecentProject { get; set; }

        public FirmwareSelectorViewModel FirmwareSelectorVm
        {
            get;
            private set;
        }
        public ReleaseNotesViewModel ReleaseNotesVm
        {
            get;
            private set;
        }

        public string NewFirmwareInfo
        {
            get;
            private set;
        }

        public bool NewFirmwareInfoVisible
        {
            get
            {
                // NewFirmwareInfo starts null, so the banner stays hidden until FirmwareUpgraded
                // sets a text.
                return !string.IsNullOrWhiteSpace(NewFirmwareInfo);
            }
        }

        public string Header
        {
            get
            {
                return string.Format(StartPageRes.ApplicationHeader, Helpers.GetProductVersion());
            }
        }

        public string ReleaseNoteContent { get; set; }

        public bool HasRecoveredProjects
        {
            get
            {
                return RecoveredProjects != null && RecoveredProjects.Count > 0;
            }
        }

        /// <summary>
        /// Starts false and only changes through ToggleRecoveredProjectCommand, which raises its
        /// change by hand because the setter is private.
        /// </summary>
        public bool ShowRecoveredProjects
        {
            get;
            private set;
        }

        public ICommand NewProjectCommand { get; private set; }

        public ICommand OpenProjectCommand { get; private set; }

        public ICommand ToggleRecoveredProjectCommand { get; private set; }

        public ICommand RemoveRecoveredProjectCommand { get; private set; }

        public ICommand SaveRecoveredProjectAsCommand { get; private set; }

        public StartPageViewModel(
            IDialogService dialogService,
            IReleaseNotesApi releaseNotesApi,
            RecentProjectsManager recentProjectsManager,
            IEventAggregator eventAggregator,
            IFirmwareManager firmwareManager,
            IStorageAdapter storageAdapter,
            IStoragePaths storagePaths,
            IZipPackageAdapter zipPackageAdapter,
            INetworkMonitor networkMonitor,
            RecoveredProjectsManager recoveredProjectsManager,
            FileBrowserViewModel fileBrowserViewModel,
            ProjectFileSyncService projectFileSyncService,
            INodesApi nodesApi,
            IUsersApi usersApi,
            ProjectManager projectManager)
        {
            _dialogService = dialogService;
            _recentProjectsManager = recentProjectsManager;
            _eventAggregator = eventAggregator;
            _storageAdapter = storageAdapter;
            _recoveredProjectsManager = recoveredProjectsManager;
            _fileBrowserViewModel = fileBrowserViewModel;
            _projectFileSyncService = projectFileSyncService;
            _projectManager = projectManager;

            // Created before Refresh can run so LoadRecoveredProjects always has a collection to
            // clear and fill.
            RecoveredProjects = new ObservableCollection<RecoveredProject>();
            FirmwareSelectorVm = new FirmwareSelectorViewModel(_eventAggregator, _dialogService, releaseNotesApi, firmwareManager, storageAdapter, storagePaths, zipPackageAdapter, networkMonitor);
            ReleaseNotesVm = new ReleaseNotesViewModel(releaseNotesApi, networkMonitor, _dialogService, _releaseNoteSystemString);
            RecentProjectsVm = new RecentProjectsViewModel(_dialogService, _recentProjectsManager, networkMonitor, projectFileSyncService, nodesApi, usersApi, projectManager, fileBrowserViewModel, storageAdapter);
            // Runs after the child view models exist, since the command handlers and the
            // subscription use them.
            RegisterSubscriptions();
            SetUpCommands();
            // Every project change triggers a full Refresh of the page.
            _projectManager.ProjectChanged += ProjectManager_ProjectChanged;
        }

        private void ProjectManager_ProjectChanged(object sender, ProjectChangedEventArgs e)
        {
            // The returned task is discarded, so the handler does not wait for the release notes
            // to finish loading.
            _ = Refresh();
        }

        public Task Refresh()
        {
            RecentProjectsVm.Refresh();
            // The recovered list is bound to the view, so it is rebuilt on the dispatcher thread.
            // Invoke blocks until that is done, so the list is complete when Refresh returns.
            Dispatcher.Invoke(() =>
            {
                LoadRecoveredProjects();
            });
            // The returned task is the release-notes load, the only step callers can await.
            return LoadReleaseNotes();
        }

        public Task Initialize()
        {
            // The firmware selector is initialized only here, not on later refreshes.
            FirmwareSelectorVm.Initialize();
            return Refresh();
        }

        private Task LoadReleaseNotes(int? count = 1)
        {
            return ReleaseNotesVm.Initialize(count);
        }

        private void RegisterSubscriptions()
        {
            _eventAggregator.Subscribe<FirmwareUpgradedMessage>(FirmwareUpgraded);
        }

        private void FirmwareUpgraded(FirmwareUpgradedMessage message)
        {
            // Fills the resource format string with the installed bundle's description.
            NewFirmwareInfo = string.Format(StartPageRes.NewFirmwareInstalled, message.FirmwareBundle.Description);
            RaisePropertyChanged(nameof(NewFirmwareInfo));
            // The visibility flag is derived from NewFirmwareInfo and has no change notification
            // of its own, so it is raised alongside.
            RaisePropertyChanged(nameof(NewFirmwareInfoVisible));
        }

        private void LoadRecoveredProjects()
        {
            // Clears and refills the list so it mirrors temporary storage exactly, newest
            // LastSavedDateTime first.
            RecoveredProjects.Clear();
            IEnumerable<RecoveredProject> recoveredProjectsInTempStorage = _recoveredProjectsManager.GetProjectsInTempStorage();
            foreach (var recoveredProject in recoveredProjectsInTempStorage.OrderByDescending(r => r.LastSavedDateTime))
            {
                RecoveredProjects.Add(recoveredProject);
            }
            RaisePropertyChanged(nameof(HasRecoveredProjects));
        }

        private void CreateNewProject()
        {
            Messenger.Send<CreateNewProjectMessage>(new CreateNewProjectMessage());
        }

        private void OpenProject()
        {
            Messenger.Send<OpenCloudProjectMessage>(new OpenCloudProjectMessage());
        }

        private async Task SaveRecoveredProjectAs(RecoveredProject item)
        {
            // The suggested file name drops every "~" from the recovered name; for example
            // "~Plant" becomes "Plant".
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = ".ebp",
                Filter = "EvveTra projects (.ebp)|*.ebp",
                FileName = item.Name.Replace("~", ""),
            };

            var result = dlg.ShowDialog();
            // ShowDialog returns bool?; cancel gives false, and only true goes on, so a cancelled
            // dialog leaves the recovered file in place.
            if (result == true)
            {
                // Copy file from temp storage to normal storage
                _storageAdapter.CopyFile(item.LocalPath, dlg.FileName);
                // The copy must come before this delete, or the project would be lost. Once
                // deleted, it no longer shows up as recovered.
                _storageAdapter.DeleteFile(item.LocalPath);
                // Registers the new path as a recent project, with the current time for both
                // timestamps.
                _recentProjectsManager.AddLocalProjectToRecentProject(dlg.FileName, SystemTime.Now, SystemTime.Now);
                // Reloads both lists so the saved project moves from the recovered list to the
                // recent list.
                await Refresh();
            }
        }

        private void RemoveRecoveredProject(RecoveredProject item)
        {
            RecoveredProjects.Remove(item);
            _storageAdapter.DeleteFile(item.LocalPath);
            // HasRecoveredProjects can only turn false when the last item is removed, so the
            // change is raised only then.
            if (!RecoveredProjects.Any())
            {
                RaisePropertyChanged(nameof(HasRecoveredProjects));
            }
        }

        private void SetUpCommands()
        {
            // The async lambda lets the save dialog and file copy finish before the page is
            // refreshed.
            SaveRecoveredProjectAsCommand = new RelayCommand<RecoveredProject>(async (project) => await SaveRecoveredProjectAs(project));
            ToggleRecoveredProjectCommand = new RelayCommand(() =>
            {
                ShowRecoveredProjects = !ShowRecoveredProjects;
                RaisePropertyChanged(nameof(ShowRecoveredProjects));
            });
            NewProjectCommand = new RelayCommand(CreateNewProject);
            RemoveRecoveredProjectCommand = new RelayCommand<RecoveredProject>(RemoveRecoveredProject);
            OpenProjectCommand = new RelayCommand(OpenProject);
        }
    }
}
