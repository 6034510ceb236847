namespace EvveTra.Studio.Services
{
    public enum ProjectChangedAction
    {
        BeginOpen,
        EndOpen,
        BeginClose,
        EndClose,
        /// <summary>
        /// The open project was saved to its storage (or as a new one).
        /// </summary>
        Saved
    }
}
