namespace EvveTra.Studio.Services
{
    /// <summary>
    /// Where the Studio keeps its own files.
    /// </summary>
    public interface IStoragePaths
    {
        /// <summary>
        /// Per-user folder: installed firmware (localfirmwares, cloudfirmwares), the sync lock,
        /// recent projects, recovered and offline projects, the saved user.
        /// </summary>
        string UserFolderPath { get; }

        /// <summary>
        /// Scratch folder (firmware bundles being built).
        /// </summary>
        string TemporaryFolderPath { get; }
    }
}
