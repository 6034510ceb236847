/*
 * Lets only one process at a time act on project file sync, using a shared JSON file in the user
 * folder that records the holder's process id and lock time. A process takes or renews the lock by
 * rewriting the file with its own entry, unless another process's entry is less than two minutes
 * old. RenewLock limits file access to once per minute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using EvveTra.Infrastructure.Abstractions;
using EvveTra.Studio.Core;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace EvveTra.Studio.Services
{
    public class ProjectFileSyncLockService
    {
        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<ProjectFileSyncLockService>();
        private readonly IStorageAdapter _storageAdapter;
        private readonly IStoragePaths _storagePaths;
        /// <summary>
        /// A process's entry is honoured for this long after its last write. The one-minute refresh
        /// interval is shorter, so a holder that keeps calling RenewLock rewrites its entry before
        /// it expires.
        /// </summary>
        private const int _syncLockTimeoutMinutes = 2;
        private const int _syncLockRefreshIntevalMinutes = 1;
        private DateTime? _lastProjectFileSyncLockRefreshed;

        private string _fileSyncLockFilePath => Path.Combine(_storagePaths.UserFolderPath, "projectfilesynclock.json");

        public ProjectFileSyncLockService(IStorageAdapter storageAdapter, IStoragePaths storagePaths)
        {
            _storageAdapter = storageAdapter;
            _storagePaths = storagePaths;
        }

        /// <summary>
        /// Within a minute of the last successful refresh it returns true without touching the
        /// file. A failed attempt leaves the timestamp unchanged, so the next call tries again.
        /// </summary>
        public bool RenewLock()
        {
            bool isLocked = true;
            if (!_lastProjectFileSyncLockRefreshed.HasValue ||
                _lastProjectFileSyncLockRefreshed.Value.AddMinutes(_syncLockRefreshIntevalMinutes) < SystemTime.Now)
            {
                isLocked = TryGetLock();
                if (isLocked)
                {
                    _lastProjectFileSyncLockRefreshed = SystemTime.Now;
                }
            }

            return isLocked;
        }

        private bool TryGetLock()
        {
            var syncLockData = GetSyncLockKey();

            // Any exception, such as the file not opening or holding malformed JSON, counts as not
            // getting the lock.
            try
            {
                using (var fileStream = _storageAdapter.OpenStream(_fileSyncLockFilePath))
                {
                    (fileStream as FileStream)?.Lock(0, fileStream.Length);

                    using (var sr = new StreamReader(fileStream))
                    {
                        var serilizedProjectSyncLockData = sr.ReadToEnd();
                        var deserializedProjectSyncLockData =
                            JsonConvert.DeserializeObject<List<SyncLockData>>(serilizedProjectSyncLockData);

                        // Entries from this process and entries older than the timeout are
                        // ignored. For example, if another process wrote at 10:00:00, its entry
                        // blocks at 10:01:30 and no longer blocks from 10:02:00 on. An empty file
                        // deserializes to null and never blocks.
                        var failedSyncLockData = deserializedProjectSyncLockData?.FirstOrDefault(i =>
                            i.ProcessId != syncLockData.ProcessId && i.LockTime.AddMinutes(_syncLockTimeoutMinutes) > SystemTime.Now);
                        if (failedSyncLockData != null)
                        {
                            _logger?.LogDebug(
                                "Failed to get sync lock for current process: {currentpid}, it is already running in another LogiX process: running process: {runningpid}, last refreshed lock time: {synctime}",
                                syncLockData.ProcessId, failedSyncLockData.ProcessId, failedSyncLockData.LockTime);
                            return false;
                        }


                        // Reset the file contents
                        fileStream.SetLength(0);
                        // Stale entries and this process's old entry are discarded, so the file
                        // ends up holding only this process's new entry.
                        var projectSyncLockData = new List<SyncLockData> { syncLockData };
                        serilizedProjectSyncLockData = JsonConvert.SerializeObject(projectSyncLockData, Formatting.Indented);

                        byte[] data = Encoding.UTF8.GetBytes(serilizedProjectSyncLockData);
                        fileStream.Write(data, 0, data.Length);
                        fileStream.Flush();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            _logger?.LogDebug("Lock suceeded for process {pid} at {time}", syncLockData.ProcessId, syncLockData.LockTime);
            return true;
        }

        private static SyncLockData GetSyncLockKey()
        {
            var process = Process.GetCurrentProcess();

            return new SyncLockData
            {
                ProcessId = process.Id,
                LockTime = SystemTime.Now
            };
        }

        private class SyncLockData
        {
            public int ProcessId { get; set; }
            public DateTime LockTime { get; set; }
        }
    }
}
