using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Http.Proxy;
using EvveTra.Studio.Contexts;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.ProjectManagement;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.IO;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core.DialogService;
using FileService.Client;
using FileService.Contract.Dtos;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// The open project and where it is stored: a local file or a cloud node. Opens, creates,
    /// saves and closes it, keeps the recent projects, the auto-saved recovery copy and, for a
    /// cloud project that cannot be saved to the cloud, its offline copy.
    /// </summary>
    public class ProjectManager
    {
        private readonly IProjectLoader _projectLoader;
        private readonly ProjectAutoSaver _projectAutoSaver;
        private readonly RecentProjectsManager _recentProjectsManager;
        private readonly ProjectFileSyncService _projectFileSyncService;
        private readonly INodesApi _nodesApi;
        private readonly IContentsApi _contentsApi;
        private readonly IStorageAdapter _storageAdapter;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IUserContext _userContext;
        private readonly IDialogService _dialogService;
        private readonly IFirmwareManager _firmwareManager;

        public event EventHandler<ProjectChangedEventArgs> ProjectChanged;
        public event Action<Guid> ConcurrencyViolationDetected;

        public ProjectManager(IProjectLoader projectLoader, ProjectAutoSaver projectAutoSaver, RecentProjectsManager recentProjectsManager,
            ProjectFileSyncService projectFileSyncService, INodesApi nodesApi, IContentsApi contentsApi, IStorageAdapter storageAdapter,
            INetworkMonitor networkMonitor, IUserContext userContext, IDialogService dialogService, IFirmwareManager firmwareManager)
        {
            _projectLoader = projectLoader;
            _projectAutoSaver = projectAutoSaver;
            _recentProjectsManager = recentProjectsManager;
            _projectFileSyncService = projectFileSyncService;
            _nodesApi = nodesApi;
            _contentsApi = contentsApi;
            _storageAdapter = storageAdapter;
            _networkMonitor = networkMonitor;
            _userContext = userContext;
            _dialogService = dialogService;
            _firmwareManager = firmwareManager;

            // An offline copy of the open project that reached the cloud gives its node a new
            // concurrency token, which the next save must send.
            _projectFileSyncService.NodeChangedEvent += (s, e) =>
            {
                if (e.Action == NodeChangedAction.Synced && CurrentNode?.Id == e.Node.Id)
                {
                    CurrentNode = e.Node;
                }
            };
        }

        public Project CurrentProject { get; private set; }

        /// <summary>
        /// The cloud node of a cloud project; null for a local one.
        /// </summary>
        public NodeResponseDto CurrentNode { get; private set; }

        public bool IsCloudProject => CurrentNode != null;

        public NodePermission NodePermission { get; private set; }

        /// <summary>
        /// The file path of a local project, the folder path (a&gt;b&gt;name) of a cloud one.
        /// </summary>
        public string StoragePath { get; private set; }

        public DateTime? LastSavedToStorage { get; private set; }

        public async Task OpenProject(OpenProjectOptions options)
        {
            CloseProject();
            OnProjectChanged(ProjectChangedAction.BeginOpen, null);
            try
            {
                var project = options.IsCloudProject ? await LoadCloudProject(options) : LoadLocalProject(options);
                if (project == null)
                {
                    OnProjectChanged(ProjectChangedAction.EndOpen, null, true);
                    return;
                }

                SetCurrentProject(project);
            }
            catch (Exception)
            {
                OnProjectChanged(ProjectChangedAction.EndOpen, null, true);
                throw;
            }
        }

        /// <summary>
        /// A new, never saved project with its default schema.
        /// </summary>
        public void CreateNewProject()
        {
            CreateProject(new List<Model.Unit>());
        }

        public void CreateProjectFromUnits(IEnumerable<Model.Unit> units)
        {
            CreateProject(units);
        }

        private void CreateProject(IEnumerable<Model.Unit> units)
        {
            CloseProject();
            OnProjectChanged(ProjectChangedAction.BeginOpen, null);

            // Like a loaded project, a new one uses the firmware of the active bundle.
            var project = new Project { Name = CommonRes.NewProjectName, NeverSaved = true, SchemaSize = SchemaSize.DefaultSchemaSize, CurrentFirmware = _firmwareManager.ActiveFirmwareBundle.Firmware };
            project.Units.AddRange(units);
            project.Schemas.Add(new CommandExecutor().ExecuteCommand(new CreateDefaultSchemaCommandHandler(new CreateDefaultSchemaCommand { Project = project })));
            project.CheckSum = ProjectLoader.CalculateChecksum(ProjectSaver.GetProjectXml(project).ToString());

            StoragePath = null;
            LastSavedToStorage = null;
            SetCurrentProject(project);
        }

        public async Task SaveProject()
        {
            var content = ProjectSaver.CreateFileContentBytes(CurrentProject);
            if (!IsCloudProject)
            {
                _storageAdapter.SaveFile(StoragePath, content, true);
                SavedToStorage();
                _recentProjectsManager.AddLocalProjectToRecentProject(StoragePath, DateTime.Now, DateTime.Now);
                return;
            }

            await SaveToCloud(content, StorageStrategy.Unversioned, null);
        }

        /// <summary>
        /// Saves the project to the cloud as a new version with the description.
        /// </summary>
        public async Task SaveProjectVersion(string versionDescription)
        {
            var content = ProjectSaver.CreateFileContentBytes(CurrentProject);
            await SaveToCloud(content, StorageStrategy.Versioned, versionDescription);
        }

        /// <summary>
        /// The project was saved as the given local file: it is stored there from now on.
        /// </summary>
        public void RefreshProject(string localFilePath)
        {
            CurrentNode = null;
            NodePermission = NodePermission.NotSet;
            StoragePath = localFilePath;
            Rename(Path.GetFileNameWithoutExtension(localFilePath));
            CurrentProject.CheckSum = ProjectLoader.CalculateChecksum(ProjectSaver.GetProjectXml(CurrentProject).ToString());
            SavedToStorage();
            _recentProjectsManager.AddLocalProjectToRecentProject(localFilePath, DateTime.Now, DateTime.Now);
        }

        /// <summary>
        /// The project was saved as the given cloud node: it is stored there from now on.
        /// </summary>
        public async Task RefreshProject(NodeResponseDto node)
        {
            Rename(node.Name);
            CurrentProject.CheckSum = ProjectLoader.CalculateChecksum(ProjectSaver.GetProjectXml(CurrentProject).ToString());
            await SetCloudNode(node);
            SavedToStorage();
        }

        /// <summary>
        /// The recovery copy is kept under the project's name: the one under the old name goes
        /// with the old name.
        /// </summary>
        private void Rename(string name)
        {
            _projectAutoSaver.Stop();
            CurrentProject.Name = name;
            _projectAutoSaver.Start(CurrentProject);
        }

        public void CloseProject()
        {
            if (CurrentProject == null)
            {
                return;
            }

            OnProjectChanged(ProjectChangedAction.BeginClose, CurrentProject);
            _projectAutoSaver.Stop();
            var project = CurrentProject;
            CurrentProject = null;
            CurrentNode = null;
            NodePermission = NodePermission.NotSet;
            StoragePath = null;
            LastSavedToStorage = null;
            OnProjectChanged(ProjectChangedAction.EndClose, project);
        }

        /// <summary>
        /// Whether the project differs from what was last loaded or saved (same checksum as the
        /// loader and the saver take).
        /// </summary>
        public bool HasUnsavedChanges()
        {
            if (CurrentProject == null)
            {
                return false;
            }

            var checkSum = ProjectLoader.CalculateChecksum(ProjectSaver.GetProjectXml(CurrentProject).ToString());
            return CurrentProject.CheckSum == null || !checkSum.SequenceEqual(CurrentProject.CheckSum);
        }

        /// <summary>
        /// The file content of the project as it is now; the project keeps counting as unsaved.
        /// </summary>
        public byte[] GetCurrentProjectContentBytes()
        {
            return ProjectSaver.CreateFileContentBytes(CurrentProject, true);
        }

        private Project LoadLocalProject(OpenProjectOptions options)
        {
            var project = LoadConfirmingFirmware(options, () => _projectLoader.Load(options.Path, options.ConfirmedProjectFirmwareDowngrade, options.ConfirmedProjectFirmwareUpgrade));
            if (project == null)
            {
                return null;
            }

            CurrentNode = null;
            NodePermission = NodePermission.NotSet;
            StoragePath = options.Path;
            LastSavedToStorage = File.GetLastWriteTime(options.Path);
            _recentProjectsManager.AddLocalProjectToRecentProject(options.Path, DateTime.Now, LastSavedToStorage.Value);
            return project;
        }

        /// <summary>
        /// A cloud project opens from its offline copy while that holds changes not yet in the
        /// cloud (or while the cloud cannot be reached), else from the cloud. An offline copy made
        /// on top of an older cloud content is a conflict: without a resolution the project does
        /// not open and ConcurrencyViolationDetected asks for one.
        /// </summary>
        private async Task<Project> LoadCloudProject(OpenProjectOptions options)
        {
            var nodeId = options.NodeId;
            var recentProject = _recentProjectsManager.GetRecentProject(nodeId);
            var hasOfflineCopy = recentProject != null && recentProject.HasLocalChanges && _projectFileSyncService.HasOfflineProject(nodeId);

            NodeResponseDto node;
            if (!_networkMonitor.HasInternet)
            {
                if (!hasOfflineCopy)
                {
                    throw new InvalidOperationException(CommonRes.NoInternetAcess);
                }

                node = new NodeResponseDto { Id = nodeId, Name = recentProject.Name, Concurrency = recentProject.LocalConcurrency, CurrentVersion = recentProject.Version ?? -1, LastStorageStrategy = recentProject.LastStorageStrategy, Type = NodeType.File };
                return LoadOfflineCopy(options, node, recentProject.Path, recentProject.NodePermission);
            }

            node = await GetNode(nodeId);
            if (hasOfflineCopy)
            {
                switch (options.ConcurrencyResolution)
                {
                    case ConcurrencyResolution.None when recentProject.LocalConcurrency != node.Concurrency:
                        _recentProjectsManager.SetRemoteConcurrency(nodeId, node.Concurrency);
                        ConcurrencyViolationDetected?.Invoke(nodeId);
                        return null;
                    case ConcurrencyResolution.DiscardLocalChanges:
                        _projectFileSyncService.RemoveOfflineProject(nodeId);
                        break;
                    default:
                        // The offline copy wins: it is sent on top of the cloud's present content.
                        var project = await LoadOfflineCopyOnline(options, node);
                        _recentProjectsManager.SetLocalChanges(nodeId, node.Concurrency);
                        _ = _projectFileSyncService.SyncOfflineProjects();
                        return project;
                }
            }

            var response = await _contentsApi.GetContentAsync(nodeId, StorageStrategy.Unversioned);
            await ThrowKnownException(response);
            using (var stream = await response.Content())
            using (var content = new MemoryStream())
            {
                await stream.CopyToAsync(content);
                var loaded = LoadConfirmingFirmware(options, () =>
                {
                    content.Position = 0;
                    return _projectLoader.Load(content, node.Name, options.ConfirmedProjectFirmwareDowngrade, options.ConfirmedProjectFirmwareUpgrade);
                });
                if (loaded != null)
                {
                    await SetCloudNode(node);
                    LastSavedToStorage = node.UpdatedDate;
                }

                return loaded;
            }
        }

        private async Task<Project> LoadOfflineCopyOnline(OpenProjectOptions options, NodeResponseDto node)
        {
            var project = LoadOfflineCopy(options, node, await GetCloudPath(node), GetPermission(node));
            return project;
        }

        private Project LoadOfflineCopy(OpenProjectOptions options, NodeResponseDto node, string path, NodePermission permission)
        {
            var project = LoadConfirmingFirmware(options, () => _projectLoader.Load(_projectFileSyncService.OfflineProjectPath(node.Id), options.ConfirmedProjectFirmwareDowngrade, options.ConfirmedProjectFirmwareUpgrade));
            if (project != null)
            {
                project.Name = node.Name;
                CurrentNode = node;
                NodePermission = permission;
                StoragePath = path;
                LastSavedToStorage = File.GetLastWriteTime(_projectFileSyncService.OfflineProjectPath(node.Id));
            }

            return project;
        }

        /// <summary>
        /// Loads; a project of another firmware than the active one is loaded only after the user
        /// agrees to the up- or downgrade. Null when the user does not.
        /// </summary>
        private Project LoadConfirmingFirmware(OpenProjectOptions options, Func<Project> load)
        {
            while (true)
            {
                try
                {
                    return load();
                }
                catch (RequiresConfirmedProjectFirmwareUpgradeException)
                {
                    if (!Confirm(MainWindowRes.ConfirmProjectFirmwareUpgrade, MainWindowRes.ConfirmProjectFirmwareUpgradeHeader))
                    {
                        return null;
                    }

                    options.ConfirmedProjectFirmwareUpgrade = true;
                }
                catch (RequiresConfirmedProjectFirmwareDowngradeException e)
                {
                    if (!Confirm(string.Format(MainWindowRes.ConfirmProjectFirmwareDowngrade, e.ProjectFirmwareVersion), MainWindowRes.ConfirmProjectFirmwareDowngradeHeader))
                    {
                        return null;
                    }

                    options.ConfirmedProjectFirmwareDowngrade = true;
                }
            }
        }

        private bool Confirm(string text, string title)
        {
            try
            {
                _dialogService.ShowDialog(StandardDialogViewModel.CreateMessageBoxDialog(text, CommonRes.Yes, CommonRes.No, title), true);
                return true;
            }
            catch (DialogServiceNegativeResultException)
            {
                return false;
            }
        }

        private async Task SaveToCloud(byte[] content, StorageStrategy storageStrategy, string versionDescription)
        {
            var nodeId = CurrentNode.Id;
            if (!_networkMonitor.HasInternet)
            {
                _projectFileSyncService.AddUnsyncedOfflineProject(nodeId, CurrentNode.Concurrency, content);
                SavedToStorage();
                return;
            }

            try
            {
                var response = await _contentsApi.SetContentAsync(nodeId, content, storageStrategy, CurrentNode.Concurrency, versionDescription, storageStrategy == StorageStrategy.Versioned);
                response.EnsureSuccessStatusCode();
                await SetCloudNode(await response.Content());
                SavedToStorage();
            }
            catch (CustomHttpRequestException e)
            {
                var known = await e.GetKnownException();
                if (known is ConcurrencyViolationException)
                {
                    // The changes are kept as the offline copy until the user settles the conflict.
                    _projectFileSyncService.AddUnsyncedOfflineProject(nodeId, CurrentNode.Concurrency, content);
                    _recentProjectsManager.SetRemoteConcurrency(nodeId, (await GetNode(nodeId)).Concurrency);
                    ConcurrencyViolationDetected?.Invoke(nodeId);
                    return;
                }

                throw known;
            }
        }

        private async Task<NodeResponseDto> GetNode(Guid nodeId)
        {
            var response = await _nodesApi.GetByIdAsync(nodeId);
            await ThrowKnownException(response);
            var node = await response.Content();
            if (node.Deleted)
            {
                _recentProjectsManager.SetNodeIsDeleted(nodeId);
                throw new NodeIsDeletedException(node);
            }

            return node;
        }

        private static async Task ThrowKnownException(HttpResponse response)
        {
            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (CustomHttpRequestException e)
            {
                throw await e.GetKnownException();
            }
        }

        private async Task SetCloudNode(NodeResponseDto node)
        {
            CurrentNode = node;
            NodePermission = GetPermission(node);
            StoragePath = await GetCloudPath(node);
            _recentProjectsManager.AddCloudProjectToRecentProject(node, StoragePath, NodePermission);
        }

        private NodePermission GetPermission(NodeResponseDto node)
        {
            return node.Users?.FirstOrDefault(u => u.UserId == _userContext.Id)?.Permission ?? NodePermission.NotSet;
        }

        /// <summary>
        /// The node's folders from the root down to it, joined by '&gt;'.
        /// </summary>
        private async Task<string> GetCloudPath(NodeResponseDto node)
        {
            var response = await _nodesApi.GetPathAsync(node.Id);
            if (!response.IsSuccessStatusCode)
            {
                return node.Name;
            }

            // The path lists the node's folders (nearest first), not the node itself.
            var names = new List<string> { node.Name };
            for (var path = await response.Content(); path != null; path = path.Parent)
            {
                names.Insert(0, path.Name);
            }

            return string.Join(">", names);
        }

        private void SavedToStorage()
        {
            CurrentProject.NeverSaved = false;
            LastSavedToStorage = DateTime.Now;
            OnProjectChanged(ProjectChangedAction.Saved, CurrentProject);
        }

        private void SetCurrentProject(Project project)
        {
            CurrentProject = project;
            _projectAutoSaver.Start(project);
            OnProjectChanged(ProjectChangedAction.EndOpen, project);
        }

        private void OnProjectChanged(ProjectChangedAction action, Project project, bool hasErrors = false)
        {
            ProjectChanged?.Invoke(this, new ProjectChangedEventArgs { Action = action, Project = project, HasErrors = hasErrors });
        }
    }
}
