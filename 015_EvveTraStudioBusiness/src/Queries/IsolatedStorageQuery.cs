/*
 * Supplies the user's isolated store for the application. It falls back to the per-domain store
 * when the application store throws IsolatedStorageException, and the caller disposes the returned
 * store.
 */
using System.IO.IsolatedStorage;
using EvveTra.Studio.Core.Queries;

namespace EvveTra.Studio.Business.Queries
{
    public class IsolatedStorageQuery : Query<IsolatedStorageFile>
    {
        public override void Execute()
        {
            IsolatedStorageFile file;
            try
            {
                file = IsolatedStorageFile.GetUserStoreForApplication();
            }
            catch (IsolatedStorageException)
            {
                file = IsolatedStorageFile.GetUserStoreForDomain();
            }

            this.Result = file;
        }
    }
}
