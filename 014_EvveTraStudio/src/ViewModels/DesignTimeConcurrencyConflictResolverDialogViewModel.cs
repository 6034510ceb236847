/*
 * Gives the dialog view model sample data for design-time display. The parameterless constructor
 * passes null for every dependency, so the base constructor skips the network subscription. It
 * then fills the remote node and user fields directly and marks the local side as discarded. It
 * raises RemoteUpdatedBy because the user is set after the base constructor. The second
 * constructor forwards real dependencies unchanged to the base class.
 */
using System;
using EvveTra.Studio.Core;
using EvveTra.Studio.Models;
using EvveTra.Studio.Services;
using EvveTra.Windows.Core.DialogService;
using AuthorizationService.Client;
using FileService.Client;

namespace EvveTra.Studio.ViewModels
{
    public class DesignTimeConcurrencyConflictResolverDialogViewModel : ConcurrencyConflictResolverDialogViewModel
    {
        public DesignTimeConcurrencyConflictResolverDialogViewModel()
            : base(null, null, null, null, null, 
                  null, null, null, null, null)
        {
            LocalDiscarded = true;
            _remoteNode = new FileService.Contract.Dtos.NodeResponseDto
            {
                Concurrency = "abc",
                Name = "My Project 1",
                Extension = "ebp",
                UpdatedDate = DateTime.Now.AddDays(-1)
            };

            _remoteUser = new AuthorizationService.Contract.UserResponseDto()
            {
                FirstName = "Bill",
                LastName = "Gates",
                Email = "user@mail.example"
            };

            RaisePropertyChanged(nameof(RemoteUpdatedBy));
        }

        public DesignTimeConcurrencyConflictResolverDialogViewModel(RecentProject recentProject, INodesApi nodesApi, IUsersApi usersApi, ProjectManager projectManager, INetworkMonitor networkMonitor, ProjectFileSyncService projectFileSyncService, FileBrowserViewModel fileBrowserViewModel, IDialogService dialogService, IStorageAdapter storageAdapter, RecentProjectsManager recentProjectsManager) 
            : base(recentProject, nodesApi, usersApi, projectManager, networkMonitor, projectFileSyncService, fileBrowserViewModel, dialogService, storageAdapter, recentProjectsManager)
        {
        }
    }
}
