/*
 * Loads release notes from the notification service for one system name and exposes the first note
 * for display. The constructor starts the load without waiting for it. The result appears later in
 * ReleaseNote along with a change notification. ShowAllCommand opens a separate web-view dialog
 * for the same system.
 */
using GalaSoft.MvvmLight;
using System;
using EvveTra.Studio.Models;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NotificationService.Client;
using NotificationService.Contract;
using EvveTra.Studio.Services;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;

namespace EvveTra.Studio.ViewModels
{

    public class ReleaseNotesViewModel : ViewModelBase
    {
        private readonly IReleaseNotesApi _releaseNotesApi;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IDialogService _dialogService;

        private readonly string _system;

        public ICommand ShowAllCommand { get; private set; }

        public bool? DialogResult { get; }
        public bool ShowAll { get; set; }
        public string Title { get; } = "Release Notes";

        public ReleaseNote ReleaseNote { get; private set; }

        public ReleaseNotesViewModel(IReleaseNotesApi releaseNotesApi, INetworkMonitor networkMonitor, IDialogService dialogService, string system)
        {
            _releaseNotesApi = releaseNotesApi;
            _networkMonitor = networkMonitor;
            _dialogService = dialogService;
            _system = system;
            ShowAllCommand = new RelayCommand(OnShowAll);
            // The returned task is not awaited, so construction finishes before the notes load.
            Initialize();
        }

        private void OnShowAll()
        {
            _dialogService.ShowDialog(new ReleaseNoteWebViewModel(_releaseNotesApi, _networkMonitor, _system), false);
        }

        /// <summary>
        /// count defaults to 1, which asks for a single note.
        /// </summary>
        public Task Initialize(int? count = 1)
        {
            return LoadReleaseNotes(count);
        }

        private async Task LoadReleaseNotes(int? count = 1)
        {
            // With no internet the method returns at once and ReleaseNote stays null.
            if (!_networkMonitor.HasInternet) return;
            try
			{
                var response = await _releaseNotesApi.Get(_system, count);
                // An unsuccessful status also leaves ReleaseNote unchanged.
                if (!response.IsSuccessStatusCode) return;
                var dtos = await response.Content();

                var releaseNotes = await ReleaseNote.FromDtoAsync(dtos);
                // FirstOrDefault gives null when the service returns no notes.
                ReleaseNote = releaseNotes.FirstOrDefault();
                // The notification is raised by hand because the private setter raises none.
                RaisePropertyChanged(nameof(ReleaseNote));
            }
            catch
            {
                //doesnt matter if we have no release to display
            }
        }
    }
}
