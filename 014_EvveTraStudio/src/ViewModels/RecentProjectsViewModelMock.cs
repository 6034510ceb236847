/*
 * Supplies a fixed RecentProjects list with three sample entries for design-time or preview use,
 * with no services behind it. The entries are a versioned cloud project with local changes, a
 * local folder project and an unversioned cloud project whose LocalConcurrency and
 * RemoteConcurrency strings differ. Each cloud entry gets a new random NodeId every time it is
 * built.
 */
using System;
using System.Collections.ObjectModel;
using EvveTra.Studio.Models;
using FileService.Contract.Dtos;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels
{
    public class RecentProjectsViewModelMock : ViewModelBase
    {
        public RecentProjectsViewModelMock()
        {
            RecentProjects = new ObservableCollection<RecentProject>
            {
                new RecentProject
                {
                    HasLocalChanges = true,
                    NodeId = Guid.NewGuid(),
                    Name = "Cloud 1",
                    Path = "Home>Projects",
                    LastStorageStrategy = StorageStrategy.Versioned,
                    Version = 3
                },
                new RecentProject
                {
                    HasLocalChanges = false,
                    Name = "Local 1",
                    Path = "C:\\Temp\\Directory1\\"
                },
                new RecentProject
                {
                    LocalConcurrency = "aaa",
                    RemoteConcurrency = "bbb",
                    NodeId = Guid.NewGuid(),
                    Name = "Cloud 2 Error",
                    Path = "Home>Projects>SubFolder1>SubFolder2",
                    LastStorageStrategy = StorageStrategy.Unversioned,
                    Version = 3
                }
            };
        }

        /// <summary>
        /// Has the same name and type as the real view model's property, so views bound to it can
        /// display this data.
        /// </summary>
        public ObservableCollection<RecentProject> RecentProjects { get; protected set; }
    }
}
