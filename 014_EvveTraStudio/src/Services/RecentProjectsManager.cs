using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Studio.Models;
using FileService.Contract.Dtos;
using Newtonsoft.Json;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// The list of recently opened projects, local and cloud, kept as JSON in the user folder.
    /// Cloud entries carry the state of their offline copy: its concurrency token against the
    /// cloud's, and whether it holds changes not yet in the cloud.
    /// </summary>
    public class RecentProjectsManager
    {
        private const int _maxRecentProjects = 10;
        private readonly IStorageAdapter _storageAdapter;
        private readonly IStoragePaths _storagePaths;
        private readonly Settings _settings;
        private readonly object _lock = new object();

        public RecentProjectsManager(IStorageAdapter storageAdapter, IStoragePaths storagePaths, Settings settings)
        {
            _storageAdapter = storageAdapter;
            _storagePaths = storagePaths;
            _settings = settings;
        }

        private string FilePath => Path.Combine(_storagePaths.UserFolderPath, "recentprojects.json");

        /// <summary>
        /// Local projects and the cloud projects of the environment the Studio works against.
        /// </summary>
        public IEnumerable<RecentProject> GetRecentProjects()
        {
            return Read().Where(p => !p.IsCloudStorage || p.TargetCloudEnvironment == _settings.TargetEnvironment).ToList();
        }

        public RecentProject GetRecentProject(Guid nodeId)
        {
            return GetRecentProjects().FirstOrDefault(p => p.NodeId == nodeId);
        }

        public void AddLocalProjectToRecentProject(string path, DateTime lastOpenedDateTime, DateTime updatedDateTime)
        {
            Update(projects =>
            {
                projects.RemoveAll(p => !p.IsCloudStorage && string.Equals(p.Path, path, StringComparison.OrdinalIgnoreCase));
                projects.Add(new RecentProject
                {
                    Name = Path.GetFileNameWithoutExtension(path),
                    Path = path,
                    LastOpenedDateTime = lastOpenedDateTime,
                    UpdatedDateTime = updatedDateTime
                });
            });
        }

        /// <summary>
        /// Records a cloud project as it is in the cloud (opened or saved there): both tokens are
        /// the node's and no local changes are pending.
        /// </summary>
        public void AddCloudProjectToRecentProject(NodeResponseDto node, string path, NodePermission permission)
        {
            Update(projects =>
            {
                var project = projects.FirstOrDefault(p => p.NodeId == node.Id) ?? new RecentProject { NodeId = node.Id };
                projects.Remove(project);
                project.TargetCloudEnvironment = _settings.TargetEnvironment;
                project.Name = node.Name;
                project.Path = path;
                project.LocalConcurrency = node.Concurrency;
                project.RemoteConcurrency = node.Concurrency;
                project.Version = node.CurrentVersion;
                project.LastStorageStrategy = node.LastStorageStrategy;
                project.NodePermission = permission;
                project.UpdatedDateTime = DateTime.SpecifyKind(node.UpdatedDate, DateTimeKind.Utc).ToLocalTime();
                project.LastOpenedDateTime = DateTime.Now;
                project.HasLocalChanges = false;
                project.NodeIsDeleted = false;
                projects.Add(project);
            });
        }

        /// <summary>
        /// The offline copy of the node holds changes made on top of the given cloud token.
        /// </summary>
        public void SetLocalChanges(Guid nodeId, string localConcurrency)
        {
            UpdateProject(nodeId, p =>
            {
                p.HasLocalChanges = true;
                p.LocalConcurrency = localConcurrency;
                p.UpdatedDateTime = DateTime.Now;
            });
        }

        /// <summary>
        /// The cloud's current token (a differing one is a concurrency conflict).
        /// </summary>
        public void SetRemoteConcurrency(Guid nodeId, string remoteConcurrency)
        {
            UpdateProject(nodeId, p => p.RemoteConcurrency = remoteConcurrency);
        }

        public void SetNodeIsDeleted(Guid nodeId)
        {
            UpdateProject(nodeId, p => p.NodeIsDeleted = true);
        }

        /// <summary>
        /// Drops the pending local changes: the entry then agrees with the cloud again.
        /// </summary>
        public void ResetLocalChanges(Guid nodeId)
        {
            UpdateProject(nodeId, p =>
            {
                p.HasLocalChanges = false;
                p.LocalConcurrency = p.RemoteConcurrency;
            });
        }

        private void UpdateProject(Guid nodeId, Action<RecentProject> change)
        {
            Update(projects =>
            {
                var project = projects.FirstOrDefault(p => p.NodeId == nodeId);
                if (project != null)
                {
                    change(project);
                }
            });
        }

        /// <summary>
        /// Keeps the most recently opened entries only.
        /// </summary>
        private void Update(Action<List<RecentProject>> change)
        {
            lock (_lock)
            {
                var projects = Read();
                change(projects);
                var kept = projects.OrderByDescending(p => p.LastOpenedDateTime).Take(_maxRecentProjects).ToList();
                _storageAdapter.SaveFile(FilePath, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(kept, Formatting.Indented)), true);
            }
        }

        private List<RecentProject> Read()
        {
            lock (_lock)
            {
                if (!_storageAdapter.FileExists(FilePath))
                {
                    return new List<RecentProject>();
                }

                return JsonConvert.DeserializeObject<List<RecentProject>>(Encoding.UTF8.GetString(_storageAdapter.ReadAllBytes(FilePath))) ?? new List<RecentProject>();
            }
        }
    }
}
