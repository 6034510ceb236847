using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Http.Proxy;
using EvveTra.Studio.Core;
using EvveTra.Studio.HelpClasses;
using FileService.Client;
using FileService.Contract.Dtos;
using Microsoft.Extensions.Logging;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// Offline copies of cloud projects ("offlineprojects/&lt;node id&gt;.ebp" in the user folder):
    /// a save that cannot reach the cloud is kept there and marked in the recent projects, and is
    /// sent to the cloud once the connection is back. Only the Studio process that holds the
    /// project file sync lock sends them. A copy whose node was changed in the cloud meanwhile is
    /// not sent: the recent project then shows a concurrency conflict for the user to resolve.
    /// </summary>
    public class ProjectFileSyncService
    {
        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<ProjectFileSyncService>();
        private readonly IContentsApi _contentsApi;
        private readonly INodesApi _nodesApi;
        private readonly IStorageAdapter _storageAdapter;
        private readonly IStoragePaths _storagePaths;
        private readonly RecentProjectsManager _recentProjectsManager;
        private readonly ProjectFileSyncLockService _lockService;
        private readonly INetworkMonitor _networkMonitor;
        private readonly SemaphoreSlim _syncing = new SemaphoreSlim(1, 1);

        public event EventHandler<NodeChangedEventArgs> NodeChangedEvent;

        public ProjectFileSyncService(IContentsApi contentsApi, INodesApi nodesApi, IStorageAdapter storageAdapter, IStoragePaths storagePaths,
            RecentProjectsManager recentProjectsManager, ProjectFileSyncLockService lockService, INetworkMonitor networkMonitor)
        {
            _contentsApi = contentsApi;
            _nodesApi = nodesApi;
            _storageAdapter = storageAdapter;
            _storagePaths = storagePaths;
            _recentProjectsManager = recentProjectsManager;
            _lockService = lockService;
            _networkMonitor = networkMonitor;
            _networkMonitor.InternetConnectivityChanged += (s, e) =>
            {
                if (e.HasInternet)
                {
                    _ = SyncOfflineProjects();
                }
            };
            // Copies left by an earlier run are sent once this one is online (its first connectivity
            // change may have come before this service was made).
            _ = Task.Run(SyncOfflineProjects);
        }

        public string OfflineProjectPath(Guid nodeId) => Path.Combine(_storagePaths.UserFolderPath, "offlineprojects", nodeId + ".ebp");

        public bool HasOfflineProject(Guid nodeId) => _storageAdapter.FileExists(OfflineProjectPath(nodeId));

        /// <summary>
        /// Keeps the content as the node's offline copy, made on top of the cloud's concurrency
        /// token given, until it can be sent.
        /// </summary>
        public void AddUnsyncedOfflineProject(Guid nodeId, string concurrency, byte[] content)
        {
            _storageAdapter.SaveFile(OfflineProjectPath(nodeId), content, true);
            _recentProjectsManager.SetLocalChanges(nodeId, concurrency);
        }

        /// <summary>
        /// The node's content agrees with the cloud again: the offline copy goes.
        /// </summary>
        public void RemoveOfflineProject(Guid nodeId)
        {
            _storageAdapter.DeleteFile(OfflineProjectPath(nodeId));
            _recentProjectsManager.ResetLocalChanges(nodeId);
        }

        /// <summary>
        /// Sends every pending offline copy while this process holds the sync lock.
        /// </summary>
        public async Task SyncOfflineProjects()
        {
            if (!_networkMonitor.HasInternet || !await _syncing.WaitAsync(0))
            {
                return;
            }

            try
            {
                foreach (var project in _recentProjectsManager.GetRecentProjects().Where(p => p.IsCloudStorage && p.HasLocalChanges && !p.NodeIsDeleted).ToList())
                {
                    if (!_lockService.RenewLock())
                    {
                        return;
                    }

                    await SyncOfflineProject(project.NodeId.Value, project.LocalConcurrency);
                }
            }
            finally
            {
                _syncing.Release();
            }
        }

        private async Task SyncOfflineProject(Guid nodeId, string localConcurrency)
        {
            var path = OfflineProjectPath(nodeId);
            if (!_storageAdapter.FileExists(path))
            {
                _recentProjectsManager.ResetLocalChanges(nodeId);
                return;
            }

            try
            {
                var nodeResponse = await _nodesApi.GetByIdAsync(nodeId);
                nodeResponse.EnsureSuccessStatusCode();
                var node = await nodeResponse.Content();
                if (node.Deleted)
                {
                    _recentProjectsManager.SetNodeIsDeleted(nodeId);
                    OnNodeChanged(node, NodeChangedAction.SyncFailed);
                    return;
                }

                var response = await _contentsApi.SetContentAsync(nodeId, _storageAdapter.ReadAllBytes(path), StorageStrategy.Unversioned, localConcurrency);
                response.EnsureSuccessStatusCode();
                var syncedNode = await response.Content();

                _storageAdapter.DeleteFile(path);
                _recentProjectsManager.SetRemoteConcurrency(nodeId, syncedNode.Concurrency);
                _recentProjectsManager.ResetLocalChanges(nodeId);
                OnNodeChanged(syncedNode, NodeChangedAction.Synced);
            }
            catch (CustomHttpRequestException e)
            {
                var known = await e.GetKnownException();
                _logger?.LogWarning(known, "Offline copy of node {nodeId} could not be synced", nodeId);
                if (known is ConcurrencyViolationException)
                {
                    var nodeResponse = await _nodesApi.GetByIdAsync(nodeId);
                    if (nodeResponse.IsSuccessStatusCode)
                    {
                        var node = await nodeResponse.Content();
                        _recentProjectsManager.SetRemoteConcurrency(nodeId, node.Concurrency);
                        OnNodeChanged(node, NodeChangedAction.SyncFailed);
                    }
                }
            }
            catch (Exception e)
            {
                _logger?.LogWarning(e, "Offline copy of node {nodeId} could not be synced", nodeId);
            }
        }

        private void OnNodeChanged(NodeResponseDto node, NodeChangedAction action)
        {
            NodeChangedEvent?.Invoke(this, new NodeChangedEventArgs { Node = node, Action = action });
        }
    }
}
