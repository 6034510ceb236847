/*
 * Finds devices on the local network through mDNS and lists the web pages they publish, so the
 * user can open them in a browser. Three browsers, one per service type, feed every announcement
 * into one handler. That handler picks a usable address and the announced path, fetches a JSON
 * description from the device, and builds result rows. It can filter by a fixed id list and adds a
 * supervisor row only for an IP address not seen before. The rows go through the background
 * worker's progress report to the collection bound to the list view. A double click or an Open
 * button on a row opens its URL.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using Tmds.MDns;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvveTra.Studio.HelpClasses;

namespace EvveTra.Studio.Dialogs
{
    public partial class WDUFinderWindow
    {
        private readonly ServiceBrowser _serviceBrowserA;
        private readonly ServiceBrowser _serviceBrowserB;
        private readonly ServiceBrowser _serviceBrowserC;

        /// <summary>
        /// Remembers the IP addresses that already got a supervisor row, so each unit gets that row
        /// only once even if it announces several services.
        /// </summary>
        private List<string> IPSupervisorAlreadyAdded { get; set; } = new List<string>();
        public ObservableCollection<ListResultRow> ResultList { get; set; } = new ObservableCollection<ListResultRow>();

        /// <summary>
        /// Only hosts the browse loop; its ProgressChanged event is what carries the discovered
        /// rows back to the window.
        /// </summary>
        private readonly BackgroundWorker
            _worker = new BackgroundWorker();

        public WDUFinderWindow()
        {
            InitializeComponent();
            DataContext = this;
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += worker_DoWork;
            _worker.ProgressChanged += Worker_ProgressChanged;
            _serviceBrowserA = new ServiceBrowser();
            _serviceBrowserB = new ServiceBrowser();
            _serviceBrowserC = new ServiceBrowser();

            _serviceBrowserA.ServiceAdded += OnServiceAdded;
            _serviceBrowserB.ServiceAdded += OnServiceAdded;
            _serviceBrowserC.ServiceAdded += OnServiceAdded;

            // Starting the worker from the constructor means discovery begins as soon as the
            // window is created.
            _worker.RunWorkerAsync();
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Rows are deduplicated on Title and Url together, so the same page announced again by
            // a repeated announcement is shown once.
            var rows = (List<ListResultRow>)e.UserState;
            foreach (var row in rows)
            {
                if (ResultList.Any(r => r.Title == row.Title && r.Url == row.Url)) continue;//already in the list
                ResultList.Add(row);
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            //list all active devices
            var worker = (BackgroundWorker)sender;
            // The one second delay runs before any browsing starts, so the browsers only start
            // after it has passed.
            System.Threading.Thread.Sleep(1000); //wait a while to make sure we have som IP addresses
            _serviceBrowserC.StartBrowse("_dorleren-evvetra._tcp", true);
            _serviceBrowserB.StartBrowse("_dorleren-evvetra-html._tcp", true);
            _serviceBrowserA.StartBrowse("_dorleren-mrn-html._tcp", true);
            // Browsing goes on in the background, and this loop just keeps the worker alive until
            // cancellation is requested, checking every ten seconds.
            while (!worker.CancellationPending)
                Thread.Sleep(10000);
        }

        private void OnServiceAdded(object sender, ServiceAnnouncementEventArgs e)
        {
            // The address chosen is the first that is not a link-local, multicast, site-local or
            // Teredo IPv6 address; if none is left, ip is null.
            var ip = e.Announcement.Addresses
                .FirstOrDefault(a => a.IsIPv6LinkLocal == false &&
                                     a.IsIPv6Multicast == false &&
                                     a.IsIPv6SiteLocal == false &&
                                     a.IsIPv6Teredo == false); //skip link-local, multicast, site-local and Teredo IPv6 addresses

            // A null address, a missing "path=" TXT entry, or a failed request or parse all throw
            // inside this block and are swallowed, so that announcement adds no rows.
            try
            {
                AddService(ip.ToString(),
                    e.Announcement.Txt.FirstOrDefault(t => t.StartsWith("path=")).Substring(5),
                    isDorlerenMarineServiceType: e.Announcement.Type == "_dorleren-mrn-html._tcp");
            }
            catch (Exception)
            {
                //It doesn't have the right service or replied too slowly
            }
        }

        /// <summary>
        /// The request is synchronous and runs on whatever thread raised the announcement; the
        /// response is read in full and parsed as untyped JSON.
        /// </summary>
        private void AddService(string ipAddress, string jsonPath, bool isDorlerenMarineServiceType)
        {
            //make the request to the device
            var request = WebRequest.Create($"http://{ipAddress}{jsonPath}");
            using var response = request.GetResponse();
            using var dataStream = response.GetResponseStream();
            using var reader = new StreamReader(dataStream);
            var responseFromServer = reader.ReadToEnd();
            dynamic data = JsonConvert.DeserializeObject(responseFromServer); //deserialize data
            if (data == null) return; //we could not get any useful information from the device, shoudn't happend
            
            // Only announcements of the "_dorleren-mrn-html._tcp" type are filtered; a device of
            // that type shows up only if its "id" field is in this list.
            if (isDorlerenMarineServiceType)
            {
                //Those are the uuid's for the currently known dorleren marine products
                string[] dorlerenMarineUuids =
                {
                    "de4a5f92-56af-4d27-bab8-15c64728fa21",
                    "aae7553d-0a69-4f08-97f0-f2488513f478",
                    "81a3cd23-cd20-4e28-8122-e1472e1588e4",
                    "004c3d47-2111-429e-b806-816140730b38",
                    "b6d317b5-2043-4562-8e22-54bcf77b4708",
                    "9b597e49-70fb-4d4e-a4e8-2154ea99fd2a",
                    "ce6e7fbb-afdb-484c-b6aa-fbc62f71bd40",
                    "9a43f0ea-eb53-420a-8818-2b7cc00c4b57",
                    "e055b5ec-bbc1-4dbd-862b-c15f901c4fad",
                    "af768e2d-88e3-4876-90f8-597f186aa8e5",
                    "48bd2675-a192-4b8f-b421-1b5008065d22",
                    "b390f4be-0d33-4da4-85fe-d98fc1fb3c0c",
                    "6619615b-735c-4b4e-93fe-daec90d3a57c",
                    "015562d4-c714-42fe-8041-ad31dda4e5f2",
                    "15e7a05e-cea6-42b0-89b5-7acbb37fbcf7",
                    "cb99820b-61cf-4219-b658-66bc6837297a",
                    "d235a612-27e8-4fdc-8791-8f78ecd35a2f",
                    "e7db4dbe-2347-4340-a0aa-190e93202980",
                    "11e88a4c-dedf-44ee-845e-f95e4d9a85be",
                    "6149d7bc-b506-404d-b98f-140703578044"
                };
                string uuid = data["id"];
                if (string.IsNullOrEmpty(uuid) || !Array.Exists(dorlerenMarineUuids, str => str == uuid))
                    return; //we don't want to display non-dorleren marine products
            }

            var list = new List<ListResultRow>();
            //add supervisor only once per ipAddress
            if (!IPSupervisorAlreadyAdded.Contains(ipAddress))
            {
                IPSupervisorAlreadyAdded.Add(ipAddress);
                // The supervisor row comes before the device's top page row in the same batch, so
                // it is listed first.
                list.Add(new ListResultRow
                {
                    Title = $"(WDU Supervisor on unit {ipAddress})",
                    Url = $"http://{ipAddress}/supervisor"
                });
            }
            //top page
            list.Add(new ListResultRow
            {
                Title = data["title"],
                Url = $"http://{ipAddress}/{data["path"]}"
            });

            // The progress percentage is unused; the list travels as UserState and is added to
            // ResultList by Worker_ProgressChanged.
            _worker.ReportProgress(0, list);
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The walk starts at the clicked element and climbs parents until it finds the row
            // container or reaches the list view itself. A click on a scrollbar or on empty space
            // therefore opens nothing.
            if (!(e.OriginalSource is DependencyObject dep)) return;
            //iteratively traverse the visual tree, remember to take care of cases when your double click is raised for Scrollbar.
            while (dep != null && dep != ResultListView)
            {
                // The test is on the exact type, so a subclass of ListViewItem would not match.
                if (dep.GetType() == typeof(ListViewItem))
                {
                    var item = (ListViewItem)dep;
                    var row = (ListResultRow)item.DataContext;
                    OpenUrl(row.Url);
                    break;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }
        }

        private static void OpenUrl(string url)
        {
            OpenUrlHelper.OpenBrowser(url);
        }

        private void ButtonOpen_OnClick(object sender, RoutedEventArgs e)
        {
            // The button sits inside a row template, so its DataContext is the row whose URL is
            // opened.
            OpenUrl(((ListResultRow)((FrameworkElement)sender).DataContext).Url);
        }
    }

    public class ListResultRow
    {
        public string Url { get; set; }
        public string Title { get; set; }
    }
}
