/*
 * Describes a project to open, either a local project by path or a cloud project by node id.
 * Instances come only from the two Create factories, since the constructor is private.
 */
using System;

namespace EvveTra.Studio.Services
{
    public class OpenProjectOptions
    {
        public static OpenProjectOptions Create(string localProjectPath) => new() { Path = localProjectPath };

        public static OpenProjectOptions Create(Guid nodeId, ConcurrencyResolution concurrencyResolution = ConcurrencyResolution.None) => new() { NodeId = nodeId, ConcurrencyResolution = concurrencyResolution };

        public Guid NodeId { get; private set; } = Guid.Empty;

        private OpenProjectOptions()
        {
        }

        /// <summary>
        /// Local options leave NodeId at Guid.Empty, which is what marks them as not cloud.
        /// </summary>
        public bool IsCloudProject => this.NodeId != Guid.Empty;

        public ConcurrencyResolution ConcurrencyResolution { get; set; }

        public string Path { get; set; }

        public bool ConfirmedProjectFirmwareDowngrade { get; set; } = false;

        public bool ConfirmedProjectFirmwareUpgrade { get; set; } = false;
    }
}
