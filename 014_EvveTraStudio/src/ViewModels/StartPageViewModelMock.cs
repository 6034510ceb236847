/*
 * Exposes a few of the start page's bindable members with no services behind them.
 */
using System.Collections.ObjectModel;
using EvveTra.Studio.Models;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels
{
    public class StartPageViewModelMock : ViewModelBase
    {
        public bool ShowRecoveredProjects
        {
            get;
            private set;
        }

        public RecentProjectsViewModelMock RecentProjectsVm
        {
            get;
            protected set;
        }

        public ObservableCollection<RecentProject> RecentProjects
        {
            get;
            protected set;
        }

        public StartPageViewModelMock()
        {
            // Only RecentProjectsVm is set; ShowRecoveredProjects stays false and RecentProjects
            // stays null.
            RecentProjectsVm = new RecentProjectsViewModelMock();
        }
    }
}
