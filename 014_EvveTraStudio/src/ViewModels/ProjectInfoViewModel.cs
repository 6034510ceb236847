/*
 * Status view model for the current project, showing its file description, the last save time in
 * local time, and a save-error flag. The ProjectManager's ProjectChanged event clears the flag,
 * and a ProjectSaveFailedMessage from the event aggregator sets it. Both then raise notifications
 * for all four status properties, so bound views re-read values that are computed on demand from
 * the ProjectManager.
 */
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Services;
using GalaSoft.MvvmLight;
using System;

namespace EvveTra.Studio.ViewModels
{
    public class ProjectInfoViewModel : ViewModelBase
    {
        #region Variables
        private readonly ProjectManager _projectManager;
        private readonly IEventAggregator _eventAggregator;
        #endregion

        #region Properties
        /// <summary>
        /// Only the two handlers change this flag; ProjectChanged resets it to false.
        /// </summary>
        public bool HasSaveErrors { get; private set; }
        public string CurrentFileInfo => GetCurrentProjectFileDescription();
        public DateTime? LastSavedProjectDateTime
        {
            get
            {
                if (!_projectManager.LastSavedToStorage.HasValue)
                {
                    return null;
                }
                // The stored save time is converted to local time; the property is null when the
                // project has never been saved to storage.
                return _projectManager.LastSavedToStorage.Value.ToLocalTime();
            }
        }
        public bool HasLastSavedDateTime => _projectManager.LastSavedToStorage.HasValue;

        #endregion

        #region Constructors
        public ProjectInfoViewModel(ProjectManager projectManager, IEventAggregator eventAggregator)
        {
            _projectManager = projectManager;
            _eventAggregator = eventAggregator;
            RegisterMessages();
        }
        #endregion

        #region Methods
        private void RegisterMessages()
        {
            _projectManager.ProjectChanged += ProjectManager_ProjectChanged;
            _eventAggregator.Subscribe<ProjectSaveFailedMessage>(ProjectSaveFailed);
        }

        private void ProjectManager_ProjectChanged(object sender, ProjectChangedEventArgs e)
        {
            HasSaveErrors = false;
            RefreshProjectStatus();
        }
        private void ProjectSaveFailed(ProjectSaveFailedMessage message)
        {
            HasSaveErrors = true;
            RefreshProjectStatus();
        }

        private void RefreshProjectStatus()
        {
            RaisePropertyChanged(() => CurrentFileInfo);
            RaisePropertyChanged(() => LastSavedProjectDateTime);
            RaisePropertyChanged(() => HasLastSavedDateTime);
            RaisePropertyChanged(() => HasSaveErrors);
        }

        private string GetCurrentProjectFileDescription()
        {
            // Non-cloud projects show only the storage path.
            if (_projectManager.CurrentProject != null)
            {
                // A cloud project gets a version suffix: -1 shows only "+"; otherwise the number
                // is followed by "+" when the last storage strategy was Unversioned, for example
                // "path, ver: 4+".
                return _projectManager.StoragePath + (!_projectManager.IsCloudProject ? "" : ", ver: " +
                 (
                    _projectManager.CurrentNode.CurrentVersion == -1 ? "+"
                        : _projectManager.CurrentNode.CurrentVersion
                             + (_projectManager.CurrentNode.LastStorageStrategy == FileService.Contract.Dtos.StorageStrategy.Unversioned
                             ? "+"
                             : "")));
            }
            // With no current project, the description is an empty string.
            return "";
        }
        #endregion
    }
}
