/*
 * Resolves a conflict between a locally stored copy of a project and its newer remote version.
 * Initialize must be awaited before display; it fetches the remote node and then the user who last
 * updated it. The user discards either the local or the remote side, which sets two mutually
 * exclusive flags. OkCommand then opens the project through ProjectManager with the matching
 * ConcurrencyResolution. When there is no internet, OK opens the project with no resolution.
 * SaveAsCommand instead saves the offline copy under a new name and opens that copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AuthorizationService.Client;
using EvveTra.Studio.Core;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Models;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.Services;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using EvveTra.Wpf.Controls.Alerts;
using FileService.Client;
using GalaSoft.MvvmLight;
using Microsoft.Extensions.Logging;

namespace EvveTra.Studio.ViewModels
{
    public class ConcurrencyConflictResolverDialogViewModel : ViewModelBase, IDialogViewModel, IDisposable
    {
        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<ConcurrencyConflictResolverDialogViewModel>();
        private readonly RecentProject _recentProject;
        private readonly INodesApi _nodesApi;
        private readonly IUsersApi _usersApi;
        private readonly ProjectManager _projectManager;
        private readonly INetworkMonitor _networkMonitor;
        private readonly ProjectFileSyncService _projectFileSyncService;
        private readonly FileBrowserViewModel _fileBrowserViewModel;
        private readonly IDialogService _dialogService;
        private readonly IStorageAdapter _storageAdapter;
        private readonly RecentProjectsManager _recentProjectsManager;

        /// <summary>
        /// Protected so the design-time subclass can fill them with sample data.
        /// </summary>
        protected FileService.Contract.Dtos.NodeResponseDto _remoteNode;
        protected AuthorizationService.Contract.UserResponseDto _remoteUser;

        public event DialogCloseRequested CloseRequested;

        public string Title
        {
            get
            {
                return CommonRes.ConcurrencyConflict;
            }
        }

        public bool? DialogResult { get; private set; }

        public string LocalName
        {
            get
            {
                return _recentProject.Name;
            }
        }

        public string RemoteName
        {
            get
            {
                return _remoteNode?.Name;
            }
        }

        public DateTime? LocalDate
        {
            get
            {
                return _recentProject?.UpdatedDateTime;
            }
        }

        /// <summary>
        /// The server date is marked as UTC without shifting its ticks, then converted to local
        /// time. Example: 10:00 from the server shows as 12:00 on a UTC+2 machine.
        /// </summary>
        public DateTime? RemoteDate
        {
            get
            {
                if (_remoteNode == null)
                {
                    return null;
                }

                return DateTime.SpecifyKind(_remoteNode.UpdatedDate, DateTimeKind.Utc).ToLocalTime();
            }
        }

        public bool LocalDiscarded { get; set; }

        public bool RemoteDiscarded { get; set; }

        /// <summary>
        /// True once either side is discarded, or whenever there is no internet connection.
        /// </summary>
        public bool ConflictIsResolved
        {
            get { return LocalDiscarded | RemoteDiscarded | !HasInternet; }
        }

        /// <summary>
        /// Empty before Initialize has loaded a user, and the email when both names are blank.
        /// Otherwise the first and last names are joined with a space, so a missing last name
        /// leaves a trailing space.
        /// </summary>
        public string RemoteUpdatedBy
        {
            get
            {
                if (_remoteUser == null)
                {
                    return String.Empty;
                }

                if (String.IsNullOrWhiteSpace(_remoteUser.FirstName) &&
                    String.IsNullOrWhiteSpace(_remoteUser.LastName))
                {
                    return _remoteUser.Email;
                }

                return $"{_remoteUser.FirstName} {_remoteUser.LastName}";
            }
        }

        public ICommand DiscardLocalCommand { get; private set; }

        public ICommand DiscardRemoteCommand { get; private set; }

        public IAsyncCommand SaveAsCommand { get; private set; }

        public IAsyncCommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public bool IsBusy { get; private set; }

        public bool HasInternet
        {
            get { return _networkMonitor.HasInternet; }
        }
        
        public ObservableCollection<Alert> Messages { get; set; } = new ObservableCollection<Alert>();

        public ConcurrencyConflictResolverDialogViewModel(RecentProject recentProject, 
            INodesApi nodesApi, IUsersApi usersApi, ProjectManager projectManager, INetworkMonitor networkMonitor, ProjectFileSyncService projectFileSyncService,
            FileBrowserViewModel fileBrowserViewModel, IDialogService dialogService, IStorageAdapter storageAdapter, RecentProjectsManager recentProjectsManager)
        {
            _recentProject = recentProject;
            _nodesApi = nodesApi;
            _usersApi = usersApi;
            _projectManager = projectManager;
            _networkMonitor = networkMonitor;
            _projectFileSyncService = projectFileSyncService;
            _fileBrowserViewModel = fileBrowserViewModel;
            _dialogService = dialogService;
            _storageAdapter = storageAdapter;
            _recentProjectsManager = recentProjectsManager;
            SetUpCommands();
            // The monitor may be null, as in the design-time subclass, so subscribing is skipped.
            if (_networkMonitor != null)
                _networkMonitor.InternetConnectivityChanged += NetworkMonitor_InternetConnectivityChanged;
        }

        /// <summary>
        /// ConflictIsResolved depends on HasInternet, so both are raised together.
        /// </summary>
        private void NetworkMonitor_InternetConnectivityChanged(object sender, NetworkMonitorEventArgs e)
        {
            RaisePropertyChanged(nameof(HasInternet));
            RaisePropertyChanged(nameof(ConflictIsResolved));
        }

        /// <summary>
        /// The node must be fetched first because the user id comes from it. Each response goes
        /// through EnsureSuccessStatusCode before its content is read. Both .Value calls throw
        /// InvalidOperationException when the project has no node id or the node has no updating
        /// user.
        /// </summary>
        public async Task Initialize()
        {
            var nodeResponse = await _nodesApi.GetByIdAsync(_recentProject.NodeId.Value, null);
            nodeResponse.EnsureSuccessStatusCode();
            _remoteNode = await nodeResponse.Content();

            var userResponse = await _usersApi.GetByIdAsync(Guid.Empty, _remoteNode.UpdatedByUserId.Value);
            userResponse.EnsureSuccessStatusCode();
            _remoteUser = await userResponse.Content();

            RaisePropertyChanged(nameof(RemoteDate));
            RaisePropertyChanged(nameof(RemoteName));
            RaisePropertyChanged(nameof(RemoteUpdatedBy));
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        internal void OnWindowClosing(object sender, CancelEventArgs e)
        {

        }

        private void SetUpCommands()
        {
            this.DiscardLocalCommand = new RelayCommand(() => DiscardProject(discardLocal: true));
            this.DiscardRemoteCommand = new RelayCommand(() => DiscardProject(discardLocal: false));
            this.SaveAsCommand = new AsyncCommand(SaveAs);
            this.OkCommand = new AsyncCommand(OnOk);
            this.CancelCommand = new RelayCommand(OnCancel);
        }

        private void OnCancel()
        {
            CloseRequested?.Invoke(this);
        }

        /// <summary>
        /// Online, any state in which LocalDiscarded is false takes the local project, including
        /// when no choice was made. The dialog closes with a true result only after the project
        /// open has been awaited.
        /// </summary>
        private async Task OnOk()
        {            
            if (HasInternet == false)
            {
                await _projectManager.OpenProject(OpenProjectOptions.Create(_recentProject.NodeId.Value, ConcurrencyResolution.None));
            }
            else
            {
                if (LocalDiscarded)
                {
                    await this.TakeRemoteProject();
                }
                else
                {
                    await this.TakeLocalProject();
                }
            }

            DialogResult = true;
            CloseRequested?.Invoke(this);
        }

        /// <summary>
        /// The two flags are always set as opposites, so only one side is discarded at a time.
        /// </summary>
        private void DiscardProject(bool discardLocal)
        {
            LocalDiscarded = discardLocal;
            RemoteDiscarded = !discardLocal;

            RaisePropertyChanged(nameof(LocalDiscarded));
            RaisePropertyChanged(nameof(RemoteDiscarded));
            RaisePropertyChanged(nameof(ConflictIsResolved));
        }

        /// <summary>
        /// Pending edits are queued as an unsynced offline project under the remote node's id and
        /// concurrency token before the open. The project is then opened with the remote changes
        /// discarded.
        /// </summary>
        private async Task TakeLocalProject()
        {
            if (_projectManager.HasUnsavedChanges())
            {
                //Last save local
                _projectFileSyncService.AddUnsyncedOfflineProject(_remoteNode.Id, _remoteNode.Concurrency, _projectManager.GetCurrentProjectContentBytes());
            }

            await OpenProject(OpenProjectOptions.Create(_remoteNode.Id, ConcurrencyResolution.DiscardRemoteChanges));
        }

        private async Task TakeRemoteProject()
        {
            await OpenProject(OpenProjectOptions.Create(_remoteNode.Id, ConcurrencyResolution.DiscardLocalChanges));
        }

        /// <summary>
        /// Reads the offline file stored for the remote node and offers it in a save dialog,
        /// defaulting to the local name plus a copy suffix. A negative dialog result arrives as
        /// DialogServiceNegativeResultException and leaves this dialog open with nothing changed.
        /// </summary>
        private async Task SaveAs()
        {
            try
            {
                // Save as from local offline file
                var contentToSave = _storageAdapter.ReadAllBytes(_projectFileSyncService.OfflineProjectPath(_remoteNode.Id));
                var settings = new FileBrowserSettings
                {
                    Type = FileBrowserType.SaveFile,
                    ContentToSave = contentToSave,
                    Extensions = new List<string>() { "ebp" },
                    InitialNodeExtension = "ebp",
                    InitialNodeName = $"{_recentProject.Name}_{CommonRes.Copy}",
                    InitialNodeId = _recentProject.NodeId
                };
                var dialogViewModel = new SelectFileDialogViewModel(_fileBrowserViewModel, settings, _projectManager);
                var dialogResult = _dialogService.ShowDialog(dialogViewModel, true);
                var result = dialogViewModel.SelectFileDialogResult;
                var selectedLocalFilePath = result.SelectedLocalFilePath;
                var selectedNodeId = result.SelectedNode?.Id;

                // Local changes for the conflicted node are reset, and this dialog is closed,
                // before the saved copy is opened.
                _recentProjectsManager.ResetLocalChanges(_remoteNode.Id);

                DialogResult = true;
                CloseRequested?.Invoke(this);

                // A chosen local file path takes precedence; otherwise the saved remote node is
                // opened by id.
                if (!selectedLocalFilePath.IsNullOrEmpty())
                {
                    await OpenProject(OpenProjectOptions.Create(selectedLocalFilePath));
                }
                else
                {
                    await OpenProject(OpenProjectOptions.Create(selectedNodeId.Value, ConcurrencyResolution.None));
                }
            }
            catch(DialogServiceNegativeResultException)
            {
                //do nothing
            }
        }

        private async Task OpenProject(OpenProjectOptions options)
        {
            await _projectManager.OpenProject(options); 
        }
    }
}
