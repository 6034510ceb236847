namespace EvveTra.Studio.Services
{
    public enum ProjectChangedAction
    {
        BeginOpen,
        EndOpen,
        BeginClose,
        EndClose
    }
}
