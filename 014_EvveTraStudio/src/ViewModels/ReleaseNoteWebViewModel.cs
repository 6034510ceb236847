/*
 * Fetches release notes for one system from a remote API and renders them as one HTML page for a
 * dialog. The constructor starts a load of ten notes, and the view-all command reloads every note.
 * Each load is skipped when the network monitor reports no internet. A failed status or any
 * exception is ignored, so the last rendered content stays in place. The HTML is exposed through
 * ReleaseNoteContent, and the change is announced with an explicit notification.
 */
using EvveTra.Infrastructure.Http.Proxy;
using EvveTra.Studio.Models;
using GalaSoft.MvvmLight;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using NotificationService.Client;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace EvveTra.Studio.ViewModels
{
    public class ReleaseNoteWebViewModel : ViewModelBase, IDialogViewModel
    {
        private ICommand _viewAllReleaseNotesCommand;
        private readonly IReleaseNotesApi _releaseNotesApi;
        private readonly INetworkMonitor _networkMonitor;
        private readonly string _system;
        public event DialogCloseRequested CloseRequested;

        public string Title { get; } = "Release Notes";


        public ICommand ShowAllCommand { get; private set; }
        public bool? DialogResult { get; }
        public ObservableCollection<ReleaseNote> ReleaseNotes { get; } = new ObservableCollection<ReleaseNote>();
        public bool ShowAll { get; set; }

        public ReleaseNoteWebViewModel(IReleaseNotesApi releaseNotesApi, INetworkMonitor networkMonitor, string system)
        {
            this._releaseNotesApi = releaseNotesApi;
            this._networkMonitor = networkMonitor;
            this._system = system;
            // The returned task is not awaited, so the constructor returns before any notes arrive
            // and the content shows up later through the property-change notification.
            Initialize(10);
        }


        public ICommand ViewAllReleaseNotesCommand => _viewAllReleaseNotesCommand ?? (_viewAllReleaseNotesCommand =
            new RelayCommand(async () =>
            {
                // A null count asks the API for every note and also makes CreateReleaseNoteContent
                // leave out the view-all link.
                await LoadReleaseNotes(null);
            }));

        public string ReleaseNoteContent { get; set; }

        public Task Initialize(int? count = 1) => LoadReleaseNotes(count);

        /// <summary>
        /// Get Release Notes
        /// </summary>
        /// <param name="count">Number of records to fetch. Null for all</param>
        private async Task LoadReleaseNotes(int? count = 1)
        {
            if (!_networkMonitor.HasInternet)
            {
                return;
            }
            try
            {
                var remoteReleaseNotes = await _releaseNotesApi.Get(_system, count);
                if (!remoteReleaseNotes.IsSuccessStatusCode)
                {
                    return;
                }
                var content = await remoteReleaseNotes.Content();
                var items = await ReleaseNote.FromDtoAsync(content);
                // count.HasValue decides the trailing link: Initialize(10) passes true and adds
                // it, while the null count from the view-all command passes false.
                CreateReleaseNoteContent(count.HasValue, items);

            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void CreateReleaseNoteContent(bool loadMore, IEnumerable<ReleaseNote> items)
        {
            // When items is empty, the body holds only the view-all link, or nothing at all after
            // a full load.
            string content = "";
            foreach (var item in items)
            {
                content += ReleaseNote.ToHtml(item);
            }

            if (loadMore)
            {
                content += "<a href='loadmore'>" + ReleaseNoteWebRes.ViewAllReleaseNotes + "</a>";
            }
            ReleaseNoteContent = @"
<html>
<head>
<style type='text/css'>
    body {
        font-family:'Segoe UI', Tahoma, Geneva, Verdana, sans-serif;            
        margin: 25px;
        }
    
    li {
          font-size:12px;
        }
</style>

    <body scroll='auto'>
        " + content + @"
    </body>";
            // ReleaseNoteContent is an auto-property whose setter raises nothing, so without this
            // call a bound view would keep showing the old HTML.
            RaisePropertyChanged("ReleaseNoteContent");
        }

    }
}
