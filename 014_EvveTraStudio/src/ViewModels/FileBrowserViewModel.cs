/*
 * Backs a file-browser view that lists folders and files from a remote node service, lets the user
 * move through them with breadcrumbs, and either picks a node or saves content into one, with the
 * local disk as a fallback. Navigation goes through NavigateToNodeId, which resolves the current
 * location, rebuilds Paths and reloads Nodes; uploads, renames, deletes and overwrites then edit
 * Nodes in place. NewFileName, SelectedItem, SelectedNode and OverwriteNode are linked: changing
 * the name checks it against Nodes and picks a matching writable file as the overwrite target.
 * Settings should be assigned before binding or Initialize, since many members, such as
 * IsSaveFileBrowserType and ListNodeByParent, dereference it without a null check. Service
 * failures are shown as an error alert plus a published notification rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EvveTra.Infrastructure.Http.Proxy;
using EvveTra.Studio.Contexts;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.Services;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using EvveTra.Wpf.Controls.Alerts;
using FileService.Client;
using FileService.Contract.Dtos;
using AlertType = EvveTra.Wpf.Controls.Alerts.AlertType;
using EvveTra.Studio.Controls;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Infrastructure;
using Severity = EvveTra.Studio.Core.EventAggregator.Severity;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// Derives from InfrastructureViewModel, whose RaisePropertyChanged and Dispatcher members are
    /// used throughout for change notification and thread marshalling.
    /// </summary>
    public class FileBrowserViewModel : InfrastructureViewModel
    {
        /// <summary>
        /// Injected services; the three API clients cover node metadata, per-user node permissions
        /// and file contents.
        /// </summary>
        private readonly IUserContext _userContext;
        private readonly INodesApi _nodesApi;
        private readonly INodeUsersApi _nodeUsersApi;
        private readonly IContentsApi _contentsApi;
        private readonly IDialogService _dialogService;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IEventAggregator _eventAggregator;
        private readonly IStorageAdapter _storageAdapter;

        /// <summary>
        /// Holds the extension without its leading dot; ValidateNewFileName compares it with node
        /// extensions together with _newFileName.
        /// </summary>
        private string _newFileExtension;
        private string _newFileName;
        private string _versionDescription;
        private bool _isBusy;
        private bool _hasWriteAcessToCurrentPath;
        private PendingNodeViewModel _pendingFile;
        private FileBrowserSettings _settings;
        private NodeViewModel _selectedItem;
        private NodeViewModel _selectedNode;
        private string _selectedLocalFilePath;

        /// <summary>
        /// Raised with true after a local file path was picked and with false when a remote file is
        /// double-clicked, so the listener can tell which source was chosen.
        /// </summary>
        public event FileSelectedDelegate FileSelected;

        public ObservableCollection<Alert> Alerts { get; set; } = new ObservableCollection<Alert>();
        public ICommand NodesDoubleClickCommand { get; private set; }
        public ICommand NavigateCommand { get; private set; }
        public ICommand BrowseLocalDiscAndSelectFileCommand { get; private set; }
        public ICommand UploadFileCommand { get; private set; }
        public ICommand CreateFolderCommand { get; private set; }
        public ICommand DeleteItemCommand { get; private set; }
        public ICommand RenameItemCommand { get; private set; }
        public ICommand OverwriteItemCommand { get; private set; }
        public ICommand AddPendingFileCommand { get; private set; }
        public ICommand RemovePendingFileCommand { get; private set; }

        /// <summary>
        /// Both checks treat NodePermission as ordered, so a higher level includes the lower ones;
        /// with nothing selected they are false.
        /// </summary>
        private bool _hasManagePermission => _selectedItem != null && _selectedItem.Permission >= NodePermission.Manage;
        private bool _hasWritePermission => _selectedItem != null && _selectedItem.Permission >= NodePermission.Write;

        public FileBrowserViewModel(IUserContext userContext,
            INodesApi nodesApi,
            INodeUsersApi nodeUsersApi,
            IContentsApi contentsApi,
            IDialogService dialogService,
            INetworkMonitor networkMonitor,
            IEventAggregator eventAggregator,
            RecentProjectsManager recentProjectsManager,
            ProjectFileSyncService projectFileSyncService,
            AuthorizationService.Client.IUsersApi usersApi,
            ProjectManager projectManager,
            IStorageAdapter storageAdapter
        )
        {
            _userContext = userContext;
            _nodesApi = nodesApi;
            _nodeUsersApi = nodeUsersApi;
            _contentsApi = contentsApi;
            _dialogService = dialogService;
            _networkMonitor = networkMonitor;
            _eventAggregator = eventAggregator;
            _storageAdapter = storageAdapter;

            Paths = new ObservableCollection<BreadcrumbNode>();
            Nodes = new ObservableCollection<NodeViewModel>();
            RecentProjectsVm = new RecentProjectsViewModel(dialogService, recentProjectsManager, networkMonitor, projectFileSyncService, nodesApi, usersApi,  projectManager, this, storageAdapter);

            SetupCommands();
            RegisterEvents();
        }

        public ObservableCollection<NodeViewModel> Nodes { get; private set; }
        public ObservableCollection<BreadcrumbNode> Paths { get; private set; }
        
        public NodeResponseDto CurrentLocationNode { get; private set; }

        /// <summary>
        /// A pending folder does not count; only a file picked through UploadFile makes this true.
        /// </summary>
        public bool HasPendingFile => _pendingFile?.NodeType == NodeType.File;

        /// <summary>
        /// The two flags are complements: every browser type other than SaveFile counts as node
        /// selection.
        /// </summary>
        public bool IsSaveFileBrowserType => _settings.Type == FileBrowserType.SaveFile;

        public bool IsSelectNodeBrowserType => _settings.Type != FileBrowserType.SaveFile;
        public bool HasSelectedItem => _selectedItem != null;
        public bool HasSelectedNode => _selectedNode != null;
        public bool HasSelectedFile => _selectedItem?.Type == NodeType.File;

        public bool HasDeletePermission => _hasManagePermission;
        public bool HasRenamePermission => _hasWritePermission;
        public bool HasOverwritePermission => _hasWritePermission;

        public bool HasCreatePermission => HasWriteAcessToCurrentLocationNode;
        public RecentProjectsViewModel RecentProjectsVm { get; protected set; }

        public bool IsOnline => _networkMonitor.HasInternet;
        /// <summary>
        /// True only when offline and not saving; ValidateHasInternet re-notifies it each time
        /// connectivity is rechecked.
        /// </summary>
        public bool IsSelectRecentProjectMode => !IsOnline && IsSelectNodeBrowserType;

        /// <summary>
        /// Any browser type other than the enum's default value gets the save-locally message; the
        /// default type gets the open-recent-or-local message.
        /// </summary>
        public Alert NoInternetAlert => _settings.Type != default(FileBrowserType)
            ? new Alert(AlertType.Information, CommonRes.NoInternetAccessSaveLocal)
            : new Alert(AlertType.Information, CommonRes.NoInternetAccessOpenRecentOrLocal);

        public FileBrowserSettings Settings
        {
            get => _settings;
            set
            {
                // Only the two browser-type flags are re-notified; other members read _settings on
                // their next access.
                if (value == _settings) return;
                _settings = value;
                RaisePropertyChanged(nameof(IsSaveFileBrowserType));
                RaisePropertyChanged(nameof(IsSelectNodeBrowserType));
            }
        }

        public string NewFileName
        {
            get => _newFileName;
            set
            {
                if (value == _newFileName) return;
                _newFileName = value;
                // The field is assigned before validation because ValidateNewFileName reads
                // _newFileName directly, and the equality guard above stops the re-entry that
                // happens when validation reselects a file with this same name.
                ValidateNewFileName();
                RaisePropertyChanged(nameof(NewFileName));
            }
        }

        public bool OverwriteExistingFile => OverwriteNode != null;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Set only by ValidateNewFileName to a same-named file that is not read-only, and cleared
        /// again on delete, reset or the next validation.
        /// </summary>
        public NodeViewModel OverwriteNode { get; private set; }

        public NodeViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (value == _selectedItem) return;
                _selectedItem = value;

                RaisePropertyChangedForSelectedItem();

                // SelectedNode follows the selection only for files; choosing a folder clears it.
                if (_selectedItem?.Type == NodeType.File)
                {
                    SelectedNode = SelectedItem;
                }
                else
                {
                    SelectedNode = null;
                }

                // While a file is pending or in save mode, picking a file copies its name into
                // NewFileName. If that name differs, ValidateNewFileName reruns, clears
                // SelectedItem and reselects a file only when both name and current extension
                // match, so a file with another extension ends up deselected.
                if (HasPendingFile || _settings.Type == FileBrowserType.SaveFile)
                {
                    if (_selectedItem?.Type == NodeType.File)
                       NewFileName = SelectedNode.Name;
                }
            }
        }

        public NodeViewModel SelectedNode
        {
            get => _selectedNode;
            set
            {
                if (value == _selectedNode) return;
                _selectedNode = value;
                RaisePropertyChanged(nameof(SelectedNode));
                RaisePropertyChanged(nameof(HasSelectedNode));
            }
        }

        public string SelectedLocalFilePath
        {
            get => _selectedLocalFilePath;
            set
            {
                if (value == _selectedLocalFilePath) return;
                _selectedLocalFilePath = value;
                RaisePropertyChanged(nameof(SelectedLocalFilePath));
            }
        }

        /// <summary>
        /// HasCreatePermission only forwards this value, so it is notified too; the upload and
        /// create-folder commands read it as their CanExecute.
        /// </summary>
        public bool HasWriteAcessToCurrentLocationNode
        {
            get => _hasWriteAcessToCurrentPath;
            set
            {
                if (value == _hasWriteAcessToCurrentPath) return;
                _hasWriteAcessToCurrentPath = value;
                RaisePropertyChanged(nameof(HasWriteAcessToCurrentLocationNode));
                RaisePropertyChanged(nameof(HasCreatePermission));
            }
        }

        public string VersionDescription
        {
            get => _versionDescription;
            set
            {
                if (value == _versionDescription) return;
                _versionDescription = value;
                RaisePropertyChanged(nameof(VersionDescription));
            }
        }

        public PendingNodeViewModel PendingFile
        {
            get => _pendingFile;
            set
            {
                if (value == _pendingFile) return;
                _pendingFile = value;
                RaisePropertyChanged(nameof(PendingFile));
                RaisePropertyChanged(nameof(HasPendingFile));
            }
        }

        /// <summary>
        /// Resets to the initial node before checking connectivity, so an offline start leaves the
        /// node list untouched and refreshes the recent-projects list instead.
        /// </summary>
        public async Task Initialize()
        {
            await ResetToInitialNode();
            await ValidateHasInternet();
        }

        public void AddContentToSelectedLocalFile()
        {
            SaveContentToSelectedLocalFile();
        }

        /// <summary>
        /// Resolves to null when offline or when saving fails; failures are reported through
        /// DisplayAlertMessage instead of thrown.
        /// </summary>
        public Task<NodeResponseDto> AddContentToSelectedNode()
        {
            return SaveContentToSelectedNode();
        }

        private void SetupCommands()
        {
            NodesDoubleClickCommand = new RelayCommand<NodeViewModel>(NavigateToNode);
            NavigateCommand = new RelayCommand<BreadcrumbNode>(Navigate);
            BrowseLocalDiscAndSelectFileCommand = new RelayCommand(BrowseLocalDiscAndSelectFile);
            // Upload and folder creation need write access to the current folder, which is taken
            // as granted at the root; adding the pending file needs a non-empty name.
            UploadFileCommand = new RelayCommand(UploadFile, () => HasWriteAcessToCurrentLocationNode);
            CreateFolderCommand = new RelayCommand(CreateFolder, () => HasWriteAcessToCurrentLocationNode);
            DeleteItemCommand = new RelayCommand<NodeViewModel>(DeleteItem);
            RenameItemCommand = new RelayCommand<NodeViewModel>(RenameItem);
            OverwriteItemCommand = new RelayCommand<NodeViewModel>(OverwriteItem);
            AddPendingFileCommand = new RelayCommand(UploadPendingFile, () => !string.IsNullOrEmpty(NewFileName));
            RemovePendingFileCommand = new RelayCommand(RemovePendingFile);
        }

        /// <summary>
        /// async void command handler. Errors from AddNode are shown as an alert and not rethrown.
        /// The pending file is cleared only after AddNode succeeds.
        /// </summary>
        private async void UploadPendingFile()
        {
            try
            {
                IsBusy = true;

                // The user may edit the name after picking the file; only the name is taken over,
                // the extension stays as AddPendingFile set it.
                _pendingFile.Name = NewFileName;

                await AddNode(_pendingFile);

                RemovePendingFile();
            }
            catch (CustomHttpRequestException ex)
            {
                DisplayAlertMessage(await ExceptionHelper.FormattedMessage(ex), CommonRes.ErrorSavingFile);
            }
            catch (Exception ex)
            {
                DisplayAlertMessage(ex.Message, CommonRes.ErrorSavingFile);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void NavigateToNode(NodeViewModel node)
        {
            // A null node navigates to the root, since NavigateToNodeId(null) clears
            // CurrentLocationNode.
            if (node == null || node.Type == NodeType.Folder)
            {
                await NavigateToNodeId(node?.Id);
            }
            else if (node.Type == NodeType.File)
            {
                // In save mode a file the user can at most read cannot be chosen as target, so
                // double-clicking it does nothing.
                if (_settings.Type == FileBrowserType.SaveFile && node.Permission <= NodePermission.Read)
                {
                    return;
                }
                FileSelected?.Invoke(false);
            }
        }

        private async void Navigate(BreadcrumbNode path)
        {
            // Clicking the crumb of the current location does nothing; at the root, a crumb with a
            // null NodeId also matches the null CurrentLocationNode Id.
            if (path.NodeId == CurrentLocationNode?.Id)
                return;

            await NavigateToNodeId(path.NodeId);
        }

        private void BrowseLocalDiscAndSelectFile()
        {
            // Select-node browsers show an open dialog and save browsers a save dialog;
            // SelectedLocalFilePath is set before FileSelected fires so handlers can read it.
            if (!GetLocalFile(out var filename, IsSelectNodeBrowserType))
                return;

            SelectedLocalFilePath = filename;
            FileSelected?.Invoke(true);
        }

        private void UploadFile()
        {
            // Uses the open dialog, so only .ebp files can be picked; the file only becomes
            // pending here and is uploaded later by AddPendingFileCommand.
            if (!GetLocalFile(out var filename))
                return;

            AddPendingFile(filename);
        }

        private bool GetLocalFile(out string filename, bool forOpen = true)
        {
            filename = null;

            var dlg = forOpen
                ? new Microsoft.Win32.OpenFileDialog
                {
                    DefaultExt = ".ebp", Filter = "EvveTra projects (.ebp)|*.ebp"
                }
                : (Microsoft.Win32.FileDialog)new Microsoft.Win32.SaveFileDialog
                {
                    // The save dialog is prefilled with the initial node name, or left blank when
                    // there is none.
                    DefaultExt = ".ebp", Filter = "EvveTra projects (.ebp)|*.ebp", FileName = _settings.InitialNodeName.IsNullOrEmpty() ? "" : _settings.InitialNodeName
                };

            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; false and null both mean the user cancelled.
            if (result != true)
                return false;

            filename = dlg.FileName;
            return true;
        }

        private void RaisePropertyChangedForSelectedItem()
        {
            RaisePropertyChanged(nameof(SelectedItem));
            RaisePropertyChanged(nameof(HasSelectedItem));
            RaisePropertyChanged(nameof(HasSelectedFile));
            RaisePropertyChanged(nameof(HasDeletePermission));
            RaisePropertyChanged(nameof(HasRenamePermission));
            RaisePropertyChanged(nameof(HasOverwritePermission));
        }

        private async Task NavigateToNodeId(Guid? nodeId)
        {
            // Offline, navigation returns silently and leaves Nodes and Paths as they were.
            if (!_networkMonitor.HasInternet)
                return;

            try
            {
                IsBusy = true;

                // UpdateCurrentLocation runs first because the listing uses CurrentLocationNode,
                // which becomes the parent folder when nodeId is a file, or stays at the previous
                // location when it cannot be resolved.
                await UpdateCurrentLocation(nodeId);
                var nodes = await ListNodeByParent(CurrentLocationNode?.Id);
                await SetNodeViewModels(nodes);

                // Reloading the folder can add or remove a same-named file, so the overwrite
                // target is recomputed against the new Nodes.
                if (_settings.Type == FileBrowserType.SaveFile)
                {
                    ValidateNewFileName();
                }
            }
            catch (CustomHttpRequestException ex)
            {
                DisplayAlertMessage(await ExceptionHelper.FormattedMessage(ex), CommonRes.ErrorRetrievingNodes);
            }
            catch (Exception ex)
            {
                DisplayAlertMessage(ex.Message, CommonRes.ErrorRetrievingNodes);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task<IOrderedEnumerable<NodeResponseDto>> ListNodeByParent(Guid? parentId)
        {
            var response = await _nodesApi.GetAsync(parentId, false);
            response.EnsureSuccessStatusCode();

            var nodes = await response.Content();

            IOrderedEnumerable<NodeResponseDto> result;
            // With a non-empty Settings.Extensions, folders are always kept so navigation still
            // works and files only if their extension is listed; an empty list keeps everything.
            // Both branches group by the numeric order of NodeType, then sort by name.
            if (_settings.Extensions.Any())
            {
                result = nodes
                         .Where(n => n.Type == NodeType.Folder || _settings.Extensions.Contains(n.Extension))
                         .OrderBy(n => n.Type)
                         .ThenBy(n => n.Name);
            }
            else
            {
                result = nodes
                         .OrderBy(n => n.Type)
                         .ThenBy(n => n.Name);   
            }

            return result;
        }

        private async Task UpdateCurrentLocation(Guid? newLocationNodeId)
        {
            if (newLocationNodeId != null)
            {
                var response = await _nodesApi.GetByIdAsync(newLocationNodeId.Value);

                var currentLocationNodeResponseDto = await response.Content();
                // A file id is resolved to its parent folder; a file without parent, or a parent
                // lookup answered with BadRequest, returns early and keeps both the previous
                // location and the previous breadcrumbs.
                if (currentLocationNodeResponseDto.Type == NodeType.File)
                {
                    if (currentLocationNodeResponseDto.ParentId == null)
                        return;

                    response = await _nodesApi.GetByIdAsync(currentLocationNodeResponseDto.ParentId.Value);

                    if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        return;

                    currentLocationNodeResponseDto = await response.Content();
                }

                // Write access comes from the current user's node-user entry, and
                // CurrentLocationNode is assigned only after that call succeeds.
                var accessLevel = await GetAccessLevelForNode(currentLocationNodeResponseDto.Id);
                HasWriteAcessToCurrentLocationNode = accessLevel >= NodePermission.Write;
                CurrentLocationNode = currentLocationNodeResponseDto;
            }
            else
            {
                CurrentLocationNode = null;
                // The root has no node of its own, so write access there is taken as granted.
                HasWriteAcessToCurrentLocationNode = true;
            }

            await UpdateCurrentPath();
        }

        private async Task<NodePermission> GetAccessLevelForNode(Guid nodeId)
        {
            // A non-success answer throws here; the callers' catch blocks turn it into an alert.
            var response = await _nodeUsersApi.GetByUserIdAsync(nodeId, _userContext.Id);
            response.EnsureSuccessStatusCode();

            var nodeUser = await response.Content();
            return nodeUser.Permission;
        }

        private async Task UpdateCurrentPath()
        {
            // Crumbs are built in a local list and swapped into Paths only at the end, so the
            // lookups below still see the previous breadcrumbs and can reuse their objects.
            var paths = new List<BreadcrumbNode>();
            var first = new BreadcrumbNode(CommonRes.HomeFolder);
            paths.Add(first);

            if (CurrentLocationNode!=null)
            {
                if (CurrentLocationNode.ParentId!=null)
                {
                    // Top-level locations skip the path request; a NotFound answer skips the
                    // ancestor crumbs and leaves only Home and the current folder.
                    var response = await _nodesApi.GetPathAsync(CurrentLocationNode.Id);
                    if (response.StatusCode!=System.Net.HttpStatusCode.NotFound)
                    {
                        response.EnsureSuccessStatusCode();
                        NodeResponsePathDto currentPath = await response.Content(); var last = default(BreadcrumbNode);
                        // Walks from the returned path entry through its Parent links, inserting
                        // each at index 1 right after Home, so the order is reversed: for entry A
                        // whose Parent is B whose Parent is C, all new, the list becomes Home, C,
                        // B, A, with A.Parent, B.Parent and C.Parent pointing to B, C and Home.
                        while (currentPath != null)
                        {
                            if (!Paths.Any(p => p.NodeId == currentPath.NodeId))
                            {
                                var node = new BreadcrumbNode(currentPath.Name, currentPath.NodeId);
                                if (last != null)
                                    last.Parent = node;
                                // Each new crumb costs one permission request and is read-only at
                                // Read or below; reused crumbs keep their existing Parent and
                                // IsReadOnly values without a request.
                                node.IsReadOnly = (await GetAccessLevelForNode(currentPath.NodeId)) <= NodePermission.Read;
                                paths.Insert(1, node);
                                last = node;
                            }
                            else
                            {
                                var node = Paths.First(p => p.NodeId == currentPath.NodeId);
                                paths.Insert(1, node);
                                last = node;
                            }
                            
                            currentPath = currentPath.Parent;
                        }

                        last.Parent = first;
                    }
                }

                // The current folder is appended as the last crumb, read-only when the user lacks
                // write access to it.
                if (CurrentLocationNode?.Type == NodeType.Folder)
                {
                    BreadcrumbNode selectedFolder = new BreadcrumbNode(CurrentLocationNode.Name, CurrentLocationNode.Id);
                    selectedFolder.IsReadOnly = !HasWriteAcessToCurrentLocationNode;
                    paths.Add(selectedFolder);
                }
            }


            Paths.Clear();
            foreach (var path in paths)
            {
                Paths.Add(path);
            }
        }

        private async Task OverwriteFile(NodeViewModel node, string fileName, string versionDescription)
        {
            try
            {
                // Reads the whole local file into memory and uploads it as a new version with the
                // node's concurrency token and the given description; on success the NodeViewModel
                // is updated in place from the server's answer.
                var content = File.ReadAllBytes(fileName);

                var response = await _contentsApi.SetContentAsync(node.Id.Value, content, StorageStrategy.Versioned, node.Concurrency, versionDescription, true);

                response.EnsureSuccessStatusCode();

                var nodeResponseDto = await response.Content();

                NodeViewModel.UpdateFromDto(node, nodeResponseDto);
            }
            catch (CustomHttpRequestException ex)
            {
                DisplayAlertMessage(await ExceptionHelper.FormattedMessage(ex), CommonRes.ErrorOverwriteNode);
            }
            catch (Exception ex)
            {
                DisplayAlertMessage(ex.Message, CommonRes.ErrorOverwriteNode);
            }
        }
        
        private async Task RenameNode(NodeViewModel node, string newName)
        {
            try
            {
                // Only the name changes; extension, parent and the concurrency token are sent back
                // unchanged.
                var nodePatchDto = new NodePatchDto
                {
                    Concurrency = node.Concurrency,
                    Extension = node.Extension,
                    Name = newName,
                    ParentId = node.ParentId,
                };

                var response = await _nodesApi.UpdateAsync(node.Id.Value, nodePatchDto);
                response.EnsureSuccessStatusCode();

                var responseDto = await response.Content();
                NodeViewModel.UpdateFromDto(node, responseDto);
            }
            catch (CustomHttpRequestException ex)
            {
                DisplayAlertMessage(await ExceptionHelper.FormattedMessage(ex), CommonRes.ErrorRenamingNode);
            }
            catch (Exception ex)
            {
                DisplayAlertMessage(ex.Message, CommonRes.ErrorRenamingNode);
            }
        }
        
        private async Task DeleteNode(NodeViewModel node)
        {
            try
            {
                var response = await _nodesApi.DeleteAsync(node.Id.Value, false);
                response.EnsureSuccessStatusCode();

                // The row is removed only after the service confirms, and a deleted node can no
                // longer remain the overwrite target.
                Nodes.Remove(node);

                if (OverwriteNode == node)
                {
                    OverwriteNode = null;
                }
            }
            catch (CustomHttpRequestException ex)
            {
                DisplayAlertMessage(await ExceptionHelper.FormattedMessage(ex), CommonRes.ErrorDeletingNode);
            }
            catch (Exception ex)
            {
                DisplayAlertMessage(ex.Message, CommonRes.ErrorDeletingNode);
            }
        }
        
        private async Task CreateNodeFolder(string folderName)
        {
            try
            {
                // AddNode returns for folders before it reads FullOriginalPath, so no file is read
                // for a new folder.
                var pendingNode = new PendingNodeViewModel
                {
                    FullOriginalPath = folderName,
                    Name = folderName,
                    NodeType = NodeType.Folder
                };

                await AddNode(pendingNode);
            }
            catch (CustomHttpRequestException ex)
            {
                DisplayAlertMessage(await ExceptionHelper.FormattedMessage(ex), CommonRes.ErrorCreatingFolder);
            }
            catch (Exception ex)
            {
                DisplayAlertMessage(ex.Message, CommonRes.ErrorCreatingFolder);
            }
        }
        
        private void DisplayAlertMessage(string message, string title)
        {
            // Replaces any existing alerts with a single error alert carrying only the title; the
            // detailed message travels in the published notification.
            Alerts.Clear();
            Alerts.Add(new Alert(AlertType.Error, title));

            _eventAggregator.Publish(new NotificationMessage
            {
                Severity = Severity.Error, Message = message, Title = title
            });
        }
        
        private async Task AddNode(PendingNodeViewModel pendingNode)
        {
            var assureUnversionedIsVersioned = false;

            Guid? nodeId;
            string nodeConcurrency;

            // A new node is created for folders, when no file is selected, or when the name
            // matched no writable file; otherwise the content goes into the selected file as a new
            // version.
            if (pendingNode.NodeType == NodeType.Folder || SelectedNode == null || !OverwriteExistingFile)
            {
                var form = new NodePostDto
                {
                    Type = pendingNode.NodeType,
                    Name = pendingNode.Name,
                    ParentId = CurrentLocationNode?.Id,
                    Extension = pendingNode.Extension
                };

                var responseNode = await _nodesApi.AddAsync(form);

                responseNode.EnsureSuccessStatusCode();

                var node = await responseNode.Content();

                // Folders have no content, so the new folder is listed and selected and the method
                // ends.
                if (node.Type == NodeType.Folder)
                {
                    var nodeViewModel = await GetNodeViewModel(node);
                    Nodes.Add(nodeViewModel);
                    SelectedItem = nodeViewModel;
                    return;
                }

                nodeId = node.Id;
                nodeConcurrency = node.Concurrency;
            }
            else
            {
                nodeId = SelectedNode.Id;
                nodeConcurrency = SelectedNode.Concurrency;
                assureUnversionedIsVersioned = true;
            }

            // The whole local file is read into memory only once the target node id is known.
            var content = File.ReadAllBytes(pendingNode.FullOriginalPath);

            // The last flag is true only when writing into an existing file; the description comes
            // from VersionDescription, which the user fills while the file is pending.
            var response = await _contentsApi.SetContentAsync(nodeId.Value, content, StorageStrategy.Versioned, nodeConcurrency, VersionDescription, assureUnversionedIsVersioned);

            response.EnsureSuccessStatusCode();

            var nodeContent = await response.Content();

            // An existing file is refreshed in place; a new one is appended and selected, which
            // also sets SelectedNode.
            if (assureUnversionedIsVersioned)
            {
                NodeViewModel.UpdateFromDto(SelectedNode, nodeContent);
            }
            else
            {
                var nodeViewModel = await GetNodeViewModel(nodeContent);
                Nodes.Add(nodeViewModel);
                SelectedItem = nodeViewModel;
            }
        }

        private Task<NodeViewModel> GetNodeViewModel(NodeResponseDto node)
        {
            // Uses the same node-users client and current user id as SetNodeViewModels, so single
            // rows and whole listings are built alike.
            return NodeViewModel.FromDto(node, _nodeUsersApi, _userContext.Id);
        }

        private async Task SetNodeViewModels(IEnumerable<NodeResponseDto> nodes)
        {
            // Nodes is emptied before the conversion is awaited, so the view shows an empty list
            // until FromDtoAsync finishes.
            Nodes.Clear();

            var files = await NodeViewModel.FromDtoAsync(nodes, _nodeUsersApi, _userContext.Id);
            foreach (var nodeViewModel in files)
            {
                Nodes.Add(nodeViewModel);
            }
        }

        private void RemovePendingFile()
        {
            VersionDescription = String.Empty;
            // Setting NewFileName to empty reruns ValidateNewFileName, which clears alerts, the
            // selection and OverwriteNode; the extension is reset after that call.
            NewFileName = String.Empty;
            _newFileExtension = String.Empty;
            PendingFile = null;
        }

        private void ValidateNewFileName()
        {
            Alerts.Clear();
            OverwriteNode = null;
            // Clearing the selection first means a file stays selected only if it matches the new
            // name.
            SelectedItem = null;

            // A match needs the same name, file type and extension, compared with ordinal string
            // equality: for name plan and extension ebp, a file plan with extension ebp matches,
            // one with extension txt does not.
            var alreadyExists = Nodes.FirstOrDefault(n => n.Name == _newFileName && n.Type == NodeType.File && n.Extension == _newFileExtension);
            if (alreadyExists != null)
            {
                SelectedItem = alreadyExists;

                // Only a permission equal to Read gives the read-only warning; any other
                // permission makes the match the overwrite target.
                if (alreadyExists.Permission == NodePermission.Read)
                {
                    Alerts.Add(new Alert(AlertType.Warning, CommonRes.FileIsReadOnly));
                }
                else
                {
                    OverwriteNode = alreadyExists;

                    Alerts.Add(new Alert(AlertType.Warning, CommonRes.FileNameAlreadyExistsSavedAsNewVersion));
                }
            }

            // OverwriteExistingFile derives from OverwriteNode, which has no setter notification,
            // so it is announced here.
            RaisePropertyChanged(nameof(OverwriteExistingFile));
        }

        private async void DeleteItem(NodeViewModel node)
        {
            var dialog = StandardDialogViewModel.CreateMessageBoxDialog(
                string.Format(CommonRes.ConfirmDelete, node.Name),
                CommonRes.Yes,
                CommonRes.No,
                CommonRes.Delete);

            var result = _dialogService.ShowDialog(dialog);
            // Deletion proceeds only on an explicit true; closing the dialog or choosing No leaves
            // the node.
            if (result != true)
                return;

            await DeleteNode(node);
        }

        private async void CreateFolder()
        {
            try
            {
                // IsBusy stays on while the folder-name dialog is open, and the finally block
                // clears it on cancel too; CreateNodeFolder handles its own service errors.
                IsBusy = true;

                var inputDialog = StandardInputDialogViewModel.CreateInputDialog(
                    CommonRes.EnterFolderName,
                    CommonRes.OK,
                    CommonRes.Cancel,
                    CommonRes.NewFolder);

                var result = _dialogService.ShowDialog(inputDialog);
                if (result != true)
                    return;

                await CreateNodeFolder(inputDialog.UserInput);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void RenameItem(NodeViewModel node)
        {
            var inputDialog = StandardInputDialogViewModel.CreateInputDialog(
                string.Format(CommonRes.EnterNewNameFor, node.Name),
                CommonRes.OK,
                CommonRes.Cancel,
                CommonRes.Rename);

            var result = _dialogService.ShowDialog(inputDialog);
            if (result != true)
                return;

            // The typed name goes to RenameNode as entered, which keeps the node's extension.
            await RenameNode(node, inputDialog.UserInput);
        }
        
        private async void OverwriteItem(NodeViewModel node)
        {
            // The local file is chosen before the description is asked for; cancelling either
            // dialog leaves the node untouched.
            var hasFile = GetLocalFile(out var fullFileName);
            if (!hasFile)
                return;

            var inputDialog = StandardInputDialogViewModel.CreateMultiLineInputDialog(
                string.Format(CommonRes.EnterVersionDescriptionFor, node.Name),
                CommonRes.OK,
                CommonRes.Cancel,
                CommonRes.ConfirmOverwriteFile);

            var result = _dialogService.ShowDialog(inputDialog);
            if (result != true)
                return;

            await OverwriteFile(node, fullFileName, inputDialog.UserInput);
        }

        private void AddPendingFile(string fullFileName)
        {
            var name = Path.GetFileName(fullFileName);
            // Splits the picked path into a base name and an extension without the dot;
            // plan.v2.ebp gives name plan.v2 and extension ebp, since only the last dot is cut.
            string fileExtension = Path.GetExtension(fullFileName)?.Substring(1); //remove the dot
            
            var dotPosition = name.LastIndexOf('.');
            if (dotPosition>-1)
            {
                name = name.Substring(0,name.LastIndexOf('.')); //Remove extension
            }

            // The extension is stored before NewFileName is assigned because that assignment runs
            // ValidateNewFileName, which compares against _newFileExtension.
            _newFileExtension = fileExtension; 
            NewFileName = name;
            PendingFile = new PendingNodeViewModel {FullOriginalPath = fullFileName, NodeType = NodeType.File, Name = name, Extension = fileExtension};
        }

        private void RegisterEvents()
        {
            _networkMonitor.InternetConnectivityChanged += NetWorkMonitor_InternetConnectivityChanged;
        }

        private async Task ResetToInitialNode()
        {
            Alerts.Clear();
            SelectedNode = null;
            OverwriteNode = null;
            PendingFile = null;
            if (_settings != null)
            {
                // NewFileName is assigned before the extension, so its immediate validation uses
                // the previous extension; in save mode, when online, NavigateToNodeId validates
                // again after loading the folder with both values in place.
                NewFileName = _settings.InitialNodeName;
                _newFileExtension = _settings.InitialNodeExtension;
                await NavigateToNodeId(_settings.InitialNodeId);
            }
        }

        private async Task ValidateHasInternet(bool resetOnHasInternet = false)
        {
            // The body runs through the Dispatcher so collection changes and notifications happen
            // on its thread, also when called from the connectivity handler; the returned Task is
            // awaited so callers wait for any reset.
            await Dispatcher.Invoke(new Func<Task>(async () =>
            {
                // With resetOnHasInternet set, regaining connectivity reloads the initial node;
                // going offline clears alerts and refreshes the recent-projects list. Initialize
                // passes false because it has just reset.
                if (_networkMonitor.HasInternet & resetOnHasInternet)
                    await ResetToInitialNode();
                else if (!_networkMonitor.HasInternet)
                {
                    Alerts.Clear();
                    RecentProjectsVm.Refresh();
                }

                RaisePropertyChanged(nameof(IsOnline));
                RaisePropertyChanged(nameof(IsSelectRecentProjectMode));
            }));
        }

        private async Task<NodeResponseDto> SaveContentToSelectedNode()
        {
            try
            {
                // Offline, this returns null without showing an alert.
                if (!_networkMonitor.HasInternet)
                    return null;

                IsBusy = true;

                // SelectedNode takes precedence over OverwriteNode; when OverwriteExistingFile is
                // true OverwriteNode is non-null, so nodeId has a value even with no selected
                // node.
                var nodeId = (SelectedNode ?? OverwriteNode)?.Id;
                var nodeConcurrency = (SelectedNode ?? OverwriteNode)?.Concurrency;

                if (!OverwriteExistingFile)
                {
                    // Path.GetFileName drops any directory part typed into the name, and a
                    // trailing .ebp is cut because the extension is sent separately:
                    // reports\plan.ebp becomes plan.
                    var fileName = Path.GetFileName(NewFileName);

                    if (fileName.EndsWith(".ebp"))
                    {
                        fileName = fileName.Substring(0, fileName.LastIndexOf(".", StringComparison.InvariantCulture));
                    }

                    var nodeFormDto = new NodePostDto
                    {
                        Type = NodeType.File,
                        Name = fileName,
                        ParentId = CurrentLocationNode?.Id,
                        Extension = "ebp"
                    };

                    var responseNode = await _nodesApi.AddAsync(nodeFormDto);

                    responseNode.EnsureSuccessStatusCode();

                    var node = await responseNode.Content();

                    nodeId = node.Id;
                    nodeConcurrency = node.Concurrency;
                }

                // Saved content is sent unversioned with no description, and the last flag mirrors
                // whether an existing file is overwritten.
                var response = await _contentsApi.SetContentAsync(nodeId.Value, _settings.ContentToSave,
                    StorageStrategy.Unversioned, nodeConcurrency, null, OverwriteExistingFile);

                response.EnsureSuccessStatusCode();

                var nodeContent = await response.Content();
                return nodeContent;
            }
            catch (CustomHttpRequestException ex)
            {

                DisplayAlertMessage(await ExceptionHelper.FormattedMessage(ex), CommonRes.ErrorSavingFile);
            }
            catch (Exception ex)
            {
                DisplayAlertMessage(ex.Message, CommonRes.ErrorSavingFile);
            }
            finally
            {
                IsBusy = false;
            }

            // Reached only after a caught failure, so the caller receives null.
            return default;
        }

        private void SaveContentToSelectedLocalFile()
        {
            try
            {
                IsBusy = true;
                // No catch here: storage errors reach the caller of AddContentToSelectedLocalFile,
                // while the finally block still clears IsBusy.
                _storageAdapter.SaveFile(SelectedLocalFilePath, _settings.ContentToSave);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// async void event handler; passing true lets a regained connection reload the initial
        /// node.
        /// </summary>
        private async void NetWorkMonitor_InternetConnectivityChanged(object sender, NetworkMonitorEventArgs e)
        {
            await ValidateHasInternet(true);
        }
    }
}
