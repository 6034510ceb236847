/*
 * Main application window: it turns view-model events and messenger messages into dialogs, message
 * boxes and docking actions, prints projects, and saves and restores its own bounds and dock
 * layout. The constructor attaches the view-model event handlers and makes the view model the
 * DataContext, then registers the message handlers. Printing runs from PrintSchemasRequest to
 * PrintDocument, which sets the page-geometry fields first; schema pages and paginated attachment
 * pages are then built from stack panels sized against those fields. Window_Initialized reads
 * window and dock layouts from Settings, and they are written back when the view model raises
 * SaveSettingsRequested. Closing goes through ExitStudio, with the _exiting flag deciding whether
 * Window_Closing lets the close through.
 */
using EvveTra.Communication.Services;
using EvveTra.Studio.Controls;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.Features.CopyPaste.PasteIssues;
using EvveTra.Studio.Features.MessageBox;
using EvveTra.Studio.Features.ProgressDialog;
using EvveTra.Studio.Features.SaveSnippet;
using EvveTra.Studio.Features.SchemaHandling;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Properties;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.InfoWindow;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.Windows.InfoWindow;
using EvveTra.Wpf.Controls.AnimatedImage;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace EvveTra.Studio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : InfrastructureWindow
    {
        /// <summary>
        /// _printMargin is the gap added under a stack panel built with addMargin. The side margins
        /// and the header and footer heights below use the same units as the printer's
        /// imageable-area extents they are subtracted from.
        /// </summary>
        private readonly int _printMargin = 25;
        /// <summary>
        /// Left and right margins together take 200 off the width, so an 800-wide imageable area
        /// leaves _pageContentWidth = 600 for headers, table cells and panels.
        /// </summary>
        private readonly int _printMarginLeft = 100;
        private readonly int _printMarginTop = 50;
        private readonly int _printMarginRight = 100;
        private readonly int _printMarginBottom = 50;
        /// <summary>
        /// The header text sits at top margin 50, so page content starts at 50 + 25 = 75
        /// (_printMarginTopWithHeader).
        /// </summary>
        private readonly int _headerHeight = 25;
        /// <summary>
        /// Footer strip height. Footers are placed at extentHeight − 50 − 40, which is 1010 on an
        /// 1100-high page.
        /// </summary>
        private readonly int _footerHeight = 40;

        /// <summary>
        /// Rx subscriptions that forward KeyDown and KeyUp to the messenger; they are kept so
        /// MainWindow_Closed can dispose them and detach the handlers.
        /// </summary>
        private IDisposable _keyDownSubscription;
        private IDisposable _keyUpSubscription;
        /// <summary>
        /// Registered against the window handle in OnSourceInitialized; its OnUsbDevicesChanged
        /// event leads to an interface rescan.
        /// </summary>
        private readonly UsbDeviceChangeDetector _usbDeviceChangeDetector;
        private readonly InterfaceScanner _interfaceScanner;
        private readonly ILogger<MainWindow> _logger;
        private readonly EvveTra.Windows.Core.DialogService.IDialogService _dialogService;
        private readonly INetworkMonitor _networkMonitor;
        /// <summary>
        /// Set by viewModel_SaveSettings when ExitStudio begins the shutdown; it lets
        /// Window_Closing stop cancelling the close.
        /// </summary>
        private bool _exiting;

        public MainWindowViewModel ViewModel { get; set; }
        /// <summary>
        /// Compact XML of the window bounds captured in Window_Initialized before the saved layout
        /// is applied; reset-layout restores it. It is empty until then, and SetWindowLayout
        /// ignores an empty string.
        /// </summary>
        public string CurrentWindowLayout { get; private set; }

        /// <summary>
        /// The info window currently shown, or null after HideInfoWindow. Showing goes through
        /// InfoWindowNoVmRequested, which hides the previous window first, so at most one is open.
        /// </summary>
        public InfoWindow InfoWindow { get; private set; }
        /// <summary>
        /// Last view model handed over by viewModel_InfoWindowRequested; a designer request that
        /// brings no view model reopens the window with this one.
        /// </summary>
        public InfoWindowViewModel InfoWindowViewModel { get; private set; }

        /// <summary>
        /// Page geometry of the current print job, set in PrintDocument from the chosen printer's
        /// imageable area before any page or panel is built. The page builders read these fields
        /// instead of taking them as arguments.
        /// </summary>
        private int _printMarginTopWithHeader;
        private double _extentWidth;
        private double _extentHeight;
        private double _pageContentWidth;

        /// <summary>
        /// Handlers are attached and DataContext is set before InitializeComponent, so the view
        /// model is in place when the XAML is loaded. Message registration, keyboard forwarding and
        /// the layout hook follow once the components exist.
        /// </summary>
        public MainWindow(MainWindowViewModel viewModel, UsbDeviceChangeDetector usbDeviceChangeDetector, InterfaceScanner interfaceScanner, ILogger<MainWindow> logger, EvveTra.Windows.Core.DialogService.IDialogService dialogService, INetworkMonitor networkMonitor)
        {
            CurrentWindowLayout = string.Empty;

            var currentDomain = AppDomain.CurrentDomain;
            // Only logs. Handling AppDomain.UnhandledException does not keep the process from
            // terminating.
            currentDomain.UnhandledException += currentDomain_UnhandledException;

            ViewModel = viewModel;

            _usbDeviceChangeDetector = usbDeviceChangeDetector;
            _interfaceScanner = interfaceScanner;
            // Each USB device change leads to _interfaceScanner.ScanInterfaces in
            // OnUsbDevicesChanged.
            _usbDeviceChangeDetector.OnUsbDevicesChanged += OnUsbDevicesChanged;
            _logger = logger;
            _dialogService = dialogService;
            _networkMonitor = networkMonitor;

            DataContext = viewModel;
            viewModel.FirmwareManagerRequested += viewModel_ShowFirmwareManagerMenuItemClicked;
            viewModel.SendFakeISOAddressClaimRequested += viewModel_SendFakeISOAddressClaimRequested;
            viewModel.MasterUnitAlreadySetErrorMessageDisplaying += ShowMasterUnitAlreadySetAlert;
            viewModel.RemovePortalConfirmationRequested += viewModel_RemovePortalConfirmationRequested;
            viewModel.StudioPreferencesWindowRequest += viewModel_StudioPreferencestWindowRequested;
            viewModel.PrintWindowRequest += viewModel_PrintWindowRequested;
            viewModel.InvalidChannelDirectionChangeOccurred += viewModel_InvalidChannelDirectionChangeOccurred;
            viewModel.RemoveSignalConfirmationRequested += viewModel_RemoveSignalConfirmationRequested;
            viewModel.InformUserOfProjectFirmwareUpgradeRequested += viewModel_InformUserOfProjectFirmwareUpgradeRequested;
            viewModel.ResetToolWindowLayoutRequested += viewModel_ResetToolWindowLayoutRequested;
            viewModel.ActivateToolWindowRequested += viewModel_ActivateToolWindow;
            viewModel.InfoWindowRequested += viewModel_InfoWindowRequested;
            // Only the designer that is active at construction is subscribed; if none is active
            // yet, this line subscribes nothing.
            if (viewModel.ActiveSchemaDesigner != null)
                viewModel.ActiveSchemaDesigner.InfoWindowNoVmRequested += InfoWindowNoVmRequested;
            viewModel.RemoveUnitConfirmationRequested += viewModel_RemoveUnitConfirmationRequested;
            viewModel.AboutBoxRequested += viewModel_AboutBoxRequested;
            viewModel.SaveSettingsRequested += viewModel_SaveSettings;
            // Watched only for SchemaDesignersCreated, which makes each document tab active once.
            viewModel.PropertyChanged += viewModel_PropertyChanged;
            ViewModel.RemoveSchemaRequested += viewModel_RemoveSchemaRequested;

            InitializeComponent();

            // Closed runs only after Window_Closing has let the close through; it releases the
            // view model and the keyboard subscriptions.
            Closed += MainWindow_Closed;

            // Registers the messenger handlers. Together with the two ShowXWhenRequested helpers
            // and keyboard forwarding, these are the window's message inputs.
            RegisterMessages();
            PassOnKeyboardEvents();
            ShowMessageBoxWhenRequested();
            ShowPasteIssueResolveDialogWhenRequested();

            // This runs once: the handler detaches itself after the first layout pass that finds a
            // document pane.
            DockManager.LayoutUpdated += DockingManager_LayoutUpdated;
        }

        

        /// <summary>
        /// Maps each message type to its handler through RegisterMessage. Events.ShowMessageBox and
        /// the paste-issue message are registered separately by ShowMessageBoxWhenRequested and
        /// ShowPasteIssueResolveDialogWhenRequested.
        /// </summary>
        private void RegisterMessages()
        {
            RegisterMessage<ShowWDUFinderWindowMessage>(ShowWDUFinderWindow);
            RegisterMessage<FirmwareUpgradedMessage>(ShowFirmwareUpdateInfo);
            RegisterMessage<ResetInvalidPropertyValuesConfirmDialogRequest>(ShowResetPropertyValuesDialogRequest);

            RegisterMessage<ShowSaveSnippetDialog>(ShowSaveSnippetDialog);

            // The message carries the unit, so it reuses the same alert that the view model's
            // MasterUnitAlreadySetErrorMessageDisplaying event raises.
            RegisterMessage<ShowMasterUnitAlreadySetAlertMessage>(message => { ShowMasterUnitAlreadySetAlert(message.CurrentMasterUnit); });
            RegisterMessage<ShowProgressDialogMessage>(ShowProgressDialog);
            RegisterMessage<ShowMessageBoxMessage>(ShowMessageBox);
            RegisterMessage<ComponentsAreMissingRequiredMasterUnitMessage>(ShowComponentIsMissingRequiredMasterUnitMessage);
            RegisterMessage<ProjectMasterUnitIsRequiredByComponentsInSchemaMessage>(ShowProjectMasterUnitIsRequiredByComponentsInSchemaMessage);
            RegisterMessage<SearchResultMessage>(ActivateSearchResultWindow);
            RegisterMessage<PrintSchemaRequest>(PrintSchemasRequest);
            RegisterMessage<ReArrangeDocumentsRequest>(ReArrangeDocumentRequest);
            RegisterMessage<RefreshActiveSchemaDesignerMessage>(RefreshActiveSchemaDesignerRequest);
            RegisterMessage<SelectInPropertyGridMessage>(SelectInPropertyGridRequest);
            RegisterMessage<ShowInvalidStandAloneMasterModeSelectionErrorMessage>(ShowInvalidStandAloneMasterModeSelectionAlertMessage);
            RegisterMessage<ShowStandAloneMasterModeSelectionInfoMessage>(ShowStandAloneMasterModeSelectionInfoMessage);
            RegisterMessage<ShowFailedToAddUnitAsStandAloneMasterModeErrorMessage>(ShowFailedToAddUnitAsStandAloneMasterModeErrorMessage);
        }

        /// <summary>
        /// Shows the message's item in the property editor by replacing its selected object.
        /// </summary>
        private void SelectInPropertyGridRequest(SelectInPropertyGridMessage obj)
        {
            ViewModel.PropertyEditor.SelectedObject = obj.Item;
        }

        private void RefreshActiveSchemaDesignerRequest(RefreshActiveSchemaDesignerMessage obj)
        {
            // Redraws the active schema designer on request.
            ViewModel.ActiveSchemaDesigner.Rewrite();
        }

        private void DockingManager_LayoutUpdated(object sender, EventArgs e)
        {
            // Looks for the first document pane anywhere in the layout tree. Until the docking
            // manager has built one, the handler returns and waits for the next layout pass.
            var layoutPane = DockManager.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
            if (layoutPane == null)
            {
                return;
            }
        
            // Locks the document tabs so their order cannot be changed by dragging, then
            // unsubscribes so later layout passes no longer call this handler.
            layoutPane.CanRepositionItems = false;
            DockManager.LayoutUpdated -= DockingManager_LayoutUpdated;

        }

        private void ReArrangeDocumentRequest(ReArrangeDocumentsRequest obj)
        {
            ViewModel.ReArrangeDocumentOrder(obj.ActiveDesigner);
        }

        private void viewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            // Every other property change is ignored.
            if (!e.PropertyName.Equals("SchemaDesignersCreated"))
            {
                return;
            }
            // Snapshot of the documents as tool-window view models. Cast requires every item in
            // DocumentsSource to be a ToolWindowViewModel.
            var items = DockManager.DocumentsSource.Cast<ToolWindowViewModel>().ToList();

            // Activates each document from last to first and forces a layout pass each time, so
            // every tab is built and the first document ends up active. With three documents the
            // order is 2, 1, 0.
            for (int i = items.Count() - 1; i >= 0; i--)
            {
                DockManager.ActiveContent = items[i];
                DockManager.UpdateLayout();
            }

        }

        private void PrintSchemasRequest(PrintSchemaRequest obj)
        {
            // Without a view model nothing is printed.
            if (ViewModel == null)
                return;

            // A project without a schema size, or with an Unknown media size, is not printed and
            // no dialog is shown.
            if (obj.Project?.SchemaSize == null || obj.Project.SchemaSize.MediaSize == Model.SchemaSize.PageMediaSizes.Unknown)
                return;

            //Make sure that all lists are empty to avoid to print several time the same document.
            obj.Project.VirtualCanvases.Clear();

            // Each selected designer's DoAddCanvasForPrint runs in ascending Schema.SortOrder.
            // PrintDocument then prints one page per entry in Project.VirtualCanvases, in list
            // order.
            foreach (var schema in obj.SelectedSchemaDesigners.OrderBy(s => s.Schema.SortOrder))
            {
                schema.DoAddCanvasForPrint();
            }

            PrintDocument(obj);
        }

        /// <summary>
        /// Maps the project's media-size enum to a print-system size by name. A value with no case
        /// here, including Unknown, becomes PageMediaSizeName.Unknown.
        /// </summary>
        private static System.Printing.PageMediaSize FromMediaSizeEnum(Model.SchemaSize.PageMediaSizes mediaSizes)
        {
            System.Printing.PageMediaSizeName sizeName = mediaSizes switch
            {
                Model.SchemaSize.PageMediaSizes.ISOA1 => System.Printing.PageMediaSizeName.ISOA1,
                Model.SchemaSize.PageMediaSizes.ISOA2 => System.Printing.PageMediaSizeName.ISOA2,
                Model.SchemaSize.PageMediaSizes.ISOA3 => System.Printing.PageMediaSizeName.ISOA3,
                Model.SchemaSize.PageMediaSizes.ISOA4 => System.Printing.PageMediaSizeName.ISOA4,
                Model.SchemaSize.PageMediaSizes.NorthAmericaExecutive => System.Printing.PageMediaSizeName.NorthAmericaExecutive,
                Model.SchemaSize.PageMediaSizes.NorthAmericaLegal => System.Printing.PageMediaSizeName.NorthAmericaLegal,
                Model.SchemaSize.PageMediaSizes.NorthAmericaLetter => System.Printing.PageMediaSizeName.NorthAmericaLetter,
                Model.SchemaSize.PageMediaSizes.NorthAmericaStatement => System.Printing.PageMediaSizeName.NorthAmericaStatement,
                Model.SchemaSize.PageMediaSizes.NorthAmericaTabloid => System.Printing.PageMediaSizeName.NorthAmericaTabloid,
                _ => System.Printing.PageMediaSizeName.Unknown
            };

            return new System.Printing.PageMediaSize(sizeName);
        }

        //https://social.msdn.microsoft.com/Forums/vstudio/en-US/bfd77693-88e7-42db-aa64-e5a07df085b9/printing-a-size-100-xps-to-print-shop-of-5000-10000-mm
        private void PrintDocument(PrintSchemaRequest printRequest)
        {
            // A missing schema size would fall back to ISO A4, but PrintSchemasRequest already
            // returns when SchemaSize is null.
            System.Printing.PageMediaSize mediaSize = FromMediaSizeEnum(printRequest.Project.SchemaSize?.MediaSize ?? Model.SchemaSize.PageMediaSizes.ISOA4);

            var printDialog = new System.Windows.Controls.PrintDialog
            {
                PrintTicket =
                {
                    PageMediaSize = mediaSize
                }
            };
            // Portrait only when the project layout says Portrait; any other layout, or a missing
            // one, prints landscape.
            printDialog.PrintTicket.PageOrientation = printRequest.Project.SchemaSize?.Layout?.Layout == Model.Layout.Portrait ? System.Printing.PageOrientation.Portrait : System.Printing.PageOrientation.Landscape;

            // Cancelling the dialog leaves before any page is built; Project.VirtualCanvases keeps
            // what PrintSchemasRequest put in it until the next request clears it.
            if (printDialog.ShowDialog() != true)
                return;

            //set print capabilities to show max printable area size
            var capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
            // The capabilities of the chosen printer and ticket give the imageable area. Its
            // extents become both the document page size and the base of every margin calculation
            // below.
            Size pageSize = new(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);

            _extentWidth = capabilities.PageImageableArea.ExtentWidth;
            _extentHeight = capabilities.PageImageableArea.ExtentHeight;

            // These fields must be set before any page builder runs, because GetTextWithBorder,
            // GetStackPanelForPrint, SetPageHeader and SetPageFooter all read them.
            _pageContentWidth = _extentWidth - (_printMarginLeft + _printMarginRight);

            _printMarginTopWithHeader = _printMarginTop + _headerHeight;

            var document = new System.Windows.Documents.FixedDocument();
            document.DocumentPaginator.PageSize = pageSize;

            // One netlist checksum per print job; it appears on the general information page and
            // again in every footer.
            var netlistChecksum = Command(new Commands.CreateNetListDataCommand { Project = printRequest.Project.Project });

            // Page order is fixed: general information, one page per schema canvas, unit and
            // channel settings, then component settings. Each attachment section is split over as
            // many pages as its panels need.
            if (printRequest.AttachGeneralProjectInformation)
                AddAttachmentPages(document, Features.PrintProject.Resources.PrintProjectRes.GeneralProjectInformation, GetGeneralProjectInformationPageDataList(printRequest.Project, netlistChecksum.Checksum), capabilities);

            foreach (var canvas in printRequest.Project.VirtualCanvases)
            {
                document.Pages.Add(GetSchemaDesignerPage(canvas, capabilities, pageSize));
            }

            if (printRequest.AttachUnitAndChannelSettings)
            {
                var units = printRequest.Project.Units;
                AddAttachmentPages(document, Features.PrintProject.Resources.PrintProjectRes.UnitAndChannelSettings, GetUnitAndChannelSettingsaPageDataList(units), capabilities);
            }

            if (printRequest.AttachComponentSettings)
            {
                // Only nodes whose runtime type is exactly ComponentNodeViewModel are listed; the
                // GetType comparison does not match nodes of derived types.
                var componentNodeViewModels = printRequest.Project.SchemaDesigners.SelectMany(p => p.Nodes).Where(p => p.GetType() == typeof(ComponentNodeViewModel)).Cast<ComponentNodeViewModel>().ToList();
                // In this section the description line is sized to the full imageable width rather
                // than to _pageContentWidth.
                AddAttachmentPages(document, Features.PrintProject.Resources.PrintProjectRes.ComponentSettings, GetComponentSettingsaPageDataList(componentNodeViewModels, capabilities.PageImageableArea.ExtentWidth), capabilities);
            }

            // Footers are added after all pages exist, so the page count in the pagination text is
            // the document total.
            SetPageFooter(document, printRequest.Project, printRequest.PrintPagination, netlistChecksum.Checksum);

            // Sends the whole fixed document to the printer chosen in the dialog, under the given
            // job description.
            printDialog.PrintDocument(document.DocumentPaginator, "My Document");
            // The print canvases took the visuals of every printed designer, also of those whose tab
            // is not shown; their canvases draw them again.
            foreach (var canvas in printRequest.Project.VirtualCanvases)
                canvas.Canvas.RebuildVisuals();
            // The active designer is redrawn after the print as well.
            ViewModel.ActiveSchemaDesigner.Rewrite();
        }

        /// <summary>
        /// Builds one page for a schema canvas. The printable copy is stretched to fill the content
        /// area, with a title header above it.
        /// </summary>
        private System.Windows.Documents.PageContent GetSchemaDesignerPage(CanvasForPrint canvasForPrint, System.Printing.PrintCapabilities capabilities, Size pageSize)
        {
            var printCanvas = canvasForPrint.Canvas.GetPrintableCanvas(new System.Windows.Rect(new Size(canvasForPrint.PrintableWidth, canvasForPrint.PrintableHeight)));

            // Width and height are scaled separately, so the canvas fills the whole area between
            // the margins and the header and footer strips. An 800 × 1100 area and a 1200 × 935
            // canvas give 600 / 1200 = 0.5 across and 935 / 935 = 1.0 down.
            var widthScale = (_extentWidth - (_printMarginLeft + _printMarginRight)) / canvasForPrint.PrintableWidth;
            var heightScale = (_extentHeight - (_printMarginTop + _printMarginBottom + _headerHeight + _footerHeight)) / canvasForPrint.PrintableHeight;

            // A LayoutTransform, not a RenderTransform, so the scaled size takes part in the
            // page's measure and arrange.
            printCanvas.LayoutTransform = new System.Windows.Media.ScaleTransform(widthScale, heightScale);

            var pageContent = GetEmptyPage(capabilities);
            pageContent.Children.Add(printCanvas);

            SetPageHeader(pageContent, canvasForPrint.Title);

            // The canvas starts below the header, at 75 from the top and 100 from the left.
            System.Windows.Documents.FixedPage.SetTop(printCanvas, _printMarginTopWithHeader);
            System.Windows.Documents.FixedPage.SetLeft(printCanvas, _printMarginLeft);

            // The fixed page is measured and then arranged at the imageable-area origin, so its
            // children have their final layout before printing.
            pageContent.Measure(pageSize);
            pageContent.Arrange(new Rect(new Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight), pageSize));
            pageContent.UpdateLayout();

            // FixedDocument pages are PageContent wrappers; the FixedPage is attached as the
            // wrapper's child through IAddChild.
            var page = new System.Windows.Documents.PageContent();
            ((System.Windows.Markup.IAddChild)page).AddChild(pageContent);
            return page;
        }

        /// <summary>
        /// Builds the general information section as a list of stack panels: title, firmware
        /// version, file name, file format version, netlist checksum, current and saved application
        /// versions, and saved and printed times. AddAttachmentPages later splits the list over
        /// pages.
        /// </summary>
        private IEnumerable<System.Windows.Controls.StackPanel> GetGeneralProjectInformationPageDataList(ProjectViewModel project, uint netListChecksum)
        {
            var pageDataList = new List<System.Windows.Controls.StackPanel>();

            pageDataList.Add(GetHeader(Features.PrintProject.Resources.PrintProjectRes.GeneralProjectInformation));

            var firmwareVersion = new List<System.Windows.Controls.TextBlock>
            {
                new System.Windows.Controls.TextBlock { Text = Features.PrintProject.Resources.PrintProjectRes.FirmwareVersion + ": " + project.CurrentFirmware.Version }
            };

            pageDataList.Add(GetStackPanelForPrint(firmwareVersion, System.Windows.Controls.Orientation.Vertical, true));

            var projectFilename = new List<System.Windows.Controls.TextBlock>
            {
                new System.Windows.Controls.TextBlock { Text = Features.PrintProject.Resources.PrintProjectRes.Filename + ": " + project.Name }
            };

            pageDataList.Add(GetStackPanelForPrint(projectFilename, System.Windows.Controls.Orientation.Vertical, true));

            var projectFileFormatVersion = new List<System.Windows.Controls.TextBlock>
            {
                new System.Windows.Controls.TextBlock { Text = $"{Features.PrintProject.Resources.PrintProjectRes.FileFormatVersion}: {project.FileFormatVersion}" }
            };

            pageDataList.Add(GetStackPanelForPrint(projectFileFormatVersion, System.Windows.Controls.Orientation.Vertical, true));

            var netlistChecksumAttachment = new List<System.Windows.Controls.TextBlock>
            {
                new System.Windows.Controls.TextBlock { Text = $"{Features.PrintProject.Resources.PrintProjectRes.Checksum}: {netListChecksum}" }
            };

            pageDataList.Add(GetStackPanelForPrint(netlistChecksumAttachment, System.Windows.Controls.Orientation.Vertical, true));

            var studioVersion = new List<System.Windows.Controls.TextBlock>
            {
                new System.Windows.Controls.TextBlock { Text = $"{Features.PrintProject.Resources.PrintProjectRes.StudioVersionCurrent}: {System.Reflection.Assembly.GetEntryAssembly().GetName().Version}" },
                new System.Windows.Controls.TextBlock { Text = $"{Features.PrintProject.Resources.PrintProjectRes.StudioVersionSaved}: {project.Project.ProjectStudioVersion}" }
            };

            pageDataList.Add(GetStackPanelForPrint(studioVersion, System.Windows.Controls.Orientation.Vertical, addMargin: true));

            // The saved time is converted to local time and carries an hour offset, so two hours
            // east of UTC the suffix reads (GMT+02). A project with no SavedAt shows an empty
            // value.
            string savedAt = project.Project.SavedAt?.ToLocalTime().ToString("yyyy-MM-dd HH:mm ('GMT'zz)") ?? string.Empty;
            // The print time is the local current time, in the same format.
            DateTime printAt = DateTime.Now;

            var projectSavedAt = new List<System.Windows.Controls.TextBlock>
            {
                new System.Windows.Controls.TextBlock { Text = Features.PrintProject.Resources.PrintProjectRes.ProjectSavedAt + ": " + savedAt },
                new System.Windows.Controls.TextBlock { Text = Features.PrintProject.Resources.PrintProjectRes.ProjectPrintedAt + ": " + printAt.ToString("yyyy-MM-dd HH:mm ('GMT'zz)") }
            };

            pageDataList.Add(GetStackPanelForPrint(projectSavedAt, System.Windows.Controls.Orientation.Vertical, true));

            return pageDataList;
        }

        /// <summary>
        /// Lists every unit as a bold id line, then name, master setting, model and unit type,
        /// followed by the rows of all its channel groups.
        /// </summary>
        private IEnumerable<System.Windows.Controls.StackPanel> GetUnitAndChannelSettingsaPageDataList(IEnumerable<UnitViewModel> units)
        {
            var pageDataList = new List<System.Windows.Controls.StackPanel>();

            pageDataList.Add(GetHeader(Features.PrintProject.Resources.PrintProjectRes.UnitAndChannelSettings));

            var unitCount = 0;

            foreach (var unit in units)
            {
                unitCount++;

                // A blank line separates units; the first unit gets none.
                if (unitCount > 1)
                    pageDataList.Add(GetStackPanelForPrint(new List<System.Windows.Controls.TextBlock> { new System.Windows.Controls.TextBlock { Text = "" } }, System.Windows.Controls.Orientation.Vertical, true));

                // Stand-alone master is checked first, then master; any other unit is shown as
                // slave.
                var unitInfo = new List<System.Windows.Controls.TextBlock>
                {
                    new System.Windows.Controls.TextBlock { Text = $"Unit: {unit.Id}", FontWeight = FontWeights.Bold },
                    new System.Windows.Controls.TextBlock { Text = "Unit name: " + unit.Name },
                    new System.Windows.Controls.TextBlock { Text = "Setting: " + (unit.IsProjectStandAloneMaster ? "Stand Alone Master" : (unit.IsProjectMaster ? "Master" : "Slave")) },
                    new System.Windows.Controls.TextBlock { Text = "Model: " + unit.ModelName },
                    new System.Windows.Controls.TextBlock { Text = "Unit type: " + unit.UnitType.Name }
                };

                // No gap is added, so the unit block and its channel table stay packed together.
                pageDataList.Add(GetStackPanelForPrint(unitInfo, System.Windows.Controls.Orientation.Vertical, false));

                pageDataList.AddRange(GetChannelGroupSettingsaPageDataList(unit.ChannelGroups));
            }

            return pageDataList;
        }

        /// <summary>
        /// For each channel group: a bold header row of bordered cells, then one row per channel.
        /// </summary>
        private IEnumerable<System.Windows.Controls.StackPanel> GetChannelGroupSettingsaPageDataList(IEnumerable<UnitViewModel.ChannelGroup> channelGroups)
        {
            var pageDataList = new List<System.Windows.Controls.StackPanel>();

            foreach (var channelGroup in channelGroups)
            {

                // An output group is the first group (SortOrderIndex 0) of a unit whose type id is
                // 0x01, 0x10 or 0x20. Only those groups get the limp-home and fuse columns.
                bool isOutputGroup = (channelGroup.Unit.UnitType.Id == 0x01 || channelGroup.Unit.UnitType.Id == 0x10 || channelGroup.Unit.UnitType.Id == 0x20) && channelGroup.SortOrderIndex == 0;
                // True when the group's out-channel component id is 0x1001, 0x1014 or 0x1024; only
                // then are limp-home and fuse values filled in.
                bool isSwitchingComponent = channelGroup.OutChannel.Component.Id == 0x1001 || channelGroup.OutChannel.Component.Id == 0x1014 || channelGroup.OutChannel.Component.Id == 0x1024;

                // Column widths are percentages of _pageContentWidth that sum to 100: 20 + 40 + 40
                // normally, and 20 + 25 + 25 + 20 + 10 for an output group.
                var cg = new List<System.Windows.Controls.Border>
                {
                    GetTextWithBorder(channelGroup.Name, 20, true),
                    GetTextWithBorder("Description", isOutputGroup ? 25 : 40, true),
                    GetTextWithBorder("Channel Setting", isOutputGroup ? 25 : 40, true)
                };

                if (isOutputGroup)
                {
                    cg.Add(GetTextWithBorder("Limp Home Action (ELH)", 20, true));
                    cg.Add(GetTextWithBorder("Fuse", 10, true));
                }

                pageDataList.Add(GetStackPanelForPrint(cg, System.Windows.Controls.Orientation.Horizontal, false));

                pageDataList.AddRange(GetChannelSettingsaPageDataList(channelGroup.Channels, isOutputGroup, isSwitchingComponent));
            }

            return pageDataList;
        }

        /// <summary>
        /// Builds one bordered row per channel. showLimpAndFuse adds the two extra columns;
        /// displayLimpAndFuse decides whether they show property values or '--'.
        /// </summary>
        private IEnumerable<System.Windows.Controls.StackPanel> GetChannelSettingsaPageDataList(IEnumerable<ChannelViewModel> channels, bool showLimpAndFuse, bool displayLimpAndFuse)
        {
            var pageDataList = new List<System.Windows.Controls.StackPanel>();

            int channelNameWidth = 20;

            foreach (var channel in channels)
            {
                var channelInfo = new List<System.Windows.Controls.Border>
                {
                    GetTextWithBorder(channel.Name, channelNameWidth)
                };

                // Only channels placed in the schema have a node to describe.
                if (channel.IsPlacedInSchema)
                {
                    // The node is picked by the direction of the placed node: Input uses
                    // InChannelNode, and any other direction uses OutChannelNode.
                    ChannelNodeViewModel channelNode = channel.PlacedChannelNode.Direction == Model.ChannelDirection.Input ? channel.InChannelNode : channel.OutChannelNode;

                    channelInfo.Add(GetTextWithBorder(channelNode.ComponentDescription, showLimpAndFuse ? 25 : 40));
                    // The main setting and the channel setting strings share one cell, joined with
                    // a comma.
                    channelInfo.Add(GetTextWithBorder(channelNode.MainChannelSettingString + ", " + channelNode.ChannelSettingString, showLimpAndFuse ? 25 : 40));

                    if (showLimpAndFuse)
                    {
                        var limpEnabled = "--";
                        // The limp-home value comes from the visible property with info id 0x26. A
                        // missing property, or a component that is not switching, leaves '--'.
                        var limpEnabledProperty = channelNode.VisibleProperties.FirstOrDefault(p => p.Info.Id == 0x26);
                        if (limpEnabledProperty != null && displayLimpAndFuse)
                            limpEnabled = GetPropertyValue(limpEnabledProperty.Value, limpEnabledProperty.DataType);

                        channelInfo.Add(GetTextWithBorder(limpEnabled, 20));

                        var limpFuse = "--";
                        // The fuse value comes from the visible property with info id 0x04, with
                        // the same '--' fallback.
                        var limpFuseProperty = channelNode.VisibleProperties.FirstOrDefault(p => p.Info.Id == 0x04);
                        if (limpFuseProperty != null && displayLimpAndFuse)
                            limpFuse = GetPropertyValue(limpFuseProperty.Value, limpFuseProperty.DataType);

                        channelInfo.Add(GetTextWithBorder(limpFuse, 10));
                    }
                }
                else
                {
                    // An unplaced channel gets one cell that spans the remaining 80 percent.
                    channelInfo.Add(GetTextWithBorder("Not being used.", 100 - channelNameWidth));
                }

                pageDataList.Add(GetStackPanelForPrint(channelInfo, System.Windows.Controls.Orientation.Horizontal, false));
            }

            return pageDataList;
        }

        /// <summary>
        /// Bordered cell whose width is a percentage of _pageContentWidth; with 600 of content
        /// width, 25 gives 150. Header cells are bold and get 10 of extra top margin and top
        /// padding, while body cells only get 10 of left padding.
        /// </summary>
        private System.Windows.Controls.Border GetTextWithBorder(string text, double percentage, bool isHeader = false)
        {
            var currentWidth = _pageContentWidth * (percentage / 100d);

            var brd = new System.Windows.Controls.Border { BorderBrush = System.Windows.Media.Brushes.Black, BorderThickness = new Thickness(1), Width = currentWidth };
            // The text wraps, and overflows only where a single word is wider than the cell.
            var tb = new System.Windows.Controls.TextBlock { Text = text, TextWrapping = System.Windows.TextWrapping.WrapWithOverflow, Width = currentWidth };

            if (isHeader)
            {
                brd.Margin = new Thickness(0, 10, 0, 0);
                tb.FontWeight = FontWeights.Bold;
                tb.Padding = new Thickness(10, 10, 0, 0);
            }
            else
                tb.Padding = new Thickness(10, 0, 0, 0);

            brd.Child = tb;

            return brd;
        }

        /// <summary>
        /// Builds the component section. For each component, in ascending node id, it adds an info
        /// panel (type, id, info header, type, description) and a properties panel with one line
        /// per visible property.
        /// </summary>
        private IEnumerable<System.Windows.Controls.StackPanel> GetComponentSettingsaPageDataList(IEnumerable<ComponentNodeViewModel> componentNodeViewModels, double extentWidth)
        {
            var pageDataList = new List<System.Windows.Controls.StackPanel>();

            pageDataList.Add(GetHeader(Features.PrintProject.Resources.PrintProjectRes.ComponentSettings));

            foreach (var component in componentNodeViewModels.OrderBy(p => p.ComponentNode.Id))
            {
                var componentInfo = new List<System.Windows.Controls.TextBlock>
                {
                    new System.Windows.Controls.TextBlock { Text = component.ComponentType, FontWeight = FontWeights.Bold },
                    new System.Windows.Controls.TextBlock { Text = $"{PropertyEditorRes.Id}: {component.ComponentNode.Id}" },
                    new System.Windows.Controls.TextBlock { Text = PropertyEditorRes.ComponentNodeInfoHeaderLabel, FontStyle = FontStyles.Italic },
                    new System.Windows.Controls.TextBlock { Text = PropertyEditorRes.ComponentNodeTypeLabel + ": " + component.ComponentType },
                    new System.Windows.Controls.TextBlock { Text = PropertyEditorRes.ComponentNodeDescriptionLabel + ": " + component.ComponentDescription, Width = extentWidth, TextWrapping = System.Windows.TextWrapping.Wrap }
                };

                var componentProperties = new List<System.Windows.Controls.TextBlock>
                {
                    new System.Windows.Controls.TextBlock { Text = PropertyEditorRes.ComponentNodePropertiesHeaderLabel, FontStyle = FontStyles.Italic }
                };

                foreach (var property in component.VisibleProperties)
                {
                    // Each property is formatted through GetProperty, so set-constrained numeric
                    // values print their text instead of the raw number.
                    componentProperties.Add(new System.Windows.Controls.TextBlock { Text = GetProperty(property.Name, property.Value, property.DataType) });
                }

                pageDataList.Add(GetStackPanelForPrint(componentInfo, System.Windows.Controls.Orientation.Vertical, true));
                pageDataList.Add(GetStackPanelForPrint(componentProperties, System.Windows.Controls.Orientation.Vertical, true));
            }

            return pageDataList;
        }

        /// <summary>
        /// Section title: a single 24-point bold line in a panel with the standard gap below it.
        /// </summary>
        private System.Windows.Controls.StackPanel GetHeader(string title)
        {
            var header = new List<System.Windows.Controls.TextBlock>
            {
                new System.Windows.Controls.TextBlock
                {
                    Text = title,
                    FontSize = 24,
                    FontWeight = FontWeights.Bold
                }
            };

            return GetStackPanelForPrint(header, System.Windows.Controls.Orientation.Vertical, addMargin: true);
        }

        /// <summary>
        /// Wraps elements in a panel of the content width (minus extraMargin when given) and fixes
        /// its height, which AddAttachmentPages relies on for page breaks.
        /// </summary>
        private System.Windows.Controls.StackPanel GetStackPanelForPrint(IEnumerable<System.Windows.UIElement> contentList, System.Windows.Controls.Orientation orientation = System.Windows.Controls.Orientation.Vertical, bool addMargin = true, double? extraMargin = null)
        {
            double width = _pageContentWidth;
            if (extraMargin.HasValue)
                width -= extraMargin.Value;

            var stackPanel = new System.Windows.Controls.StackPanel();

            foreach (var content in contentList)
            {
                stackPanel.Children.Add(content);
            }

            stackPanel.Width = width;
            stackPanel.Orientation = orientation;

            // The Arrange call gives the panel a layout pass against this width, after which
            // DesiredSize holds its content height. The height is then fixed to that value plus
            // the 25 gap when addMargin is set, so 40 of content gives 65.
            stackPanel.Arrange(new Rect(0, 0, width, 1000));
            stackPanel.Height = stackPanel.DesiredSize.Height + (addMargin ? _printMargin : 0);

            return stackPanel;
        }

        /// <summary>
        /// Formats 'name: value' and picks a formatter by the exact runtime type of dataType.
        /// Derived types and a null dataType fall through to the plain form, which the string
        /// formatters also return.
        /// </summary>
        private string GetProperty(string name, object value, DataTypeViewModel dataType = null)
        {
            if (dataType != null)
            {
                var type = dataType.GetType();

                if (type == typeof(NumericTypeViewModel))
                {
                    var numericDataType = dataType as NumericTypeViewModel;
                    return GetProperty_Numeric(name, value, numericDataType);
                }

                if (type == typeof(StringTypeViewModel))
                {
                    var stringDataType = dataType as StringTypeViewModel;
                    return GetProperty_String(name, value, stringDataType);
                }

                if (type == typeof(StringUTF16LETypeViewModel))
                {
                    var stringUTF16LEDataType = dataType as StringUTF16LETypeViewModel;
                    return GetProperty_Other(name, value, stringUTF16LEDataType);
                }
            }

            return $"{name}: {value}";
        }

        private string GetProperty_Numeric(string name, object value, NumericTypeViewModel dataType)
        {
            switch (dataType.ConstraintType)
            {
                case Model.Constraint.Set:
                    // For a Set constraint the value is matched against the SetValues keys as a
                    // long and that key's text is shown; with no match the raw value is shown. A
                    // key 2 with text T turns value 2 into 'name: T'.
                    return name + ": " + (dataType.SetValues.FirstOrDefault(p => p.Key == (long)value)?.Text ?? value.ToString());
            }

            // Every other constraint type prints the raw value.
            return $"{name}: {value}";
        }

        private string GetProperty_String(string name, object value, StringTypeViewModel dataType)
        {
            return $"{name}: {value}";
        }

        private string GetProperty_Other(string name, object value, StringUTF16LETypeViewModel dataType)
        {
            return $"{name}: {value}";
        }

        /// <summary>
        /// Value-only counterpart of GetProperty, used for table cells, with the same type dispatch
        /// and fallbacks.
        /// </summary>
        private string GetPropertyValue(object value, DataTypeViewModel dataType = null)
        {
            if (dataType != null)
            {
                var type = dataType.GetType();

                if (type == typeof(NumericTypeViewModel))
                {
                    var numericDataType = dataType as NumericTypeViewModel;
                    return GetPropertyValue_Numeric(value, numericDataType);
                }

                if (type == typeof(StringTypeViewModel))
                {
                    var stringDataType = dataType as StringTypeViewModel;
                    return GetPropertyValue_String(value, stringDataType);
                }

                if (type == typeof(StringUTF16LETypeViewModel))
                {
                    var stringUTF16LEDataType = dataType as StringUTF16LETypeViewModel;
                    return GetPropertyValue_Other(value, stringUTF16LEDataType);
                }
            }

            return value.ToString();
        }

        private string GetPropertyValue_Numeric(object value, NumericTypeViewModel dataType)
        {
            switch (dataType.ConstraintType)
            {
                case Model.Constraint.Set:
                    // Set-constrained numeric values print the matching text, or else the raw
                    // value.
                    return dataType.SetValues.FirstOrDefault(p => p.Key == (long)value)?.Text ?? value.ToString();
            }

            return value.ToString();
        }

        private string GetPropertyValue_String(object value, StringTypeViewModel dataType)
        {
            return value.ToString();
        }

        private string GetPropertyValue_Other(object value, StringUTF16LETypeViewModel dataType)
        {
            return value.ToString();
        }

        /// <summary>
        /// Packs the panels onto pages greedily. Panels are taken in order while their summed
        /// heights fit the content height, and the panel that would overflow starts a new page.
        /// With a 935 limit and heights 500, 400, 100, the pages hold [500, 400] and [100].
        /// </summary>
        private void AddAttachmentPages(System.Windows.Documents.FixedDocument document, string title, IEnumerable<System.Windows.Controls.StackPanel> attachmentList, System.Printing.PrintCapabilities capabilities)
        {
            double labelCurrentLength = 0;
            double pageMaxLength = capabilities.PageImageableArea.ExtentHeight - (_printMarginTop + _printMarginBottom + _headerHeight + _footerHeight);

            var dataList = new List<System.Windows.Controls.StackPanel>();

            foreach (var item in attachmentList)
            {
                // Panel heights were fixed by GetStackPanelForPrint, so this sum matches what
                // GetAttachmentPage stacks.
                if (item.Height + labelCurrentLength <= pageMaxLength)
                {
                    dataList.Add(item);
                    labelCurrentLength += item.Height;
                }
                else
                {
                    // GetAttachmentPage adds the panels to the page straight away, so clearing and
                    // reusing dataList afterwards leaves that page intact.
                    document.Pages.Add(GetAttachmentPage(capabilities, title, dataList));

                    dataList.Clear();

                    dataList.Add(item);
                    labelCurrentLength = item.Height;
                }
            }

            // The last, partly filled page is added here; an empty list adds no page.
            if (dataList.Count > 0)
                document.Pages.Add(GetAttachmentPage(capabilities, title, dataList));
        }

        /// <summary>
        /// Lays out one attachment page: the header, then the panels stacked downward from 75 by
        /// their fixed heights.
        /// </summary>
        private System.Windows.Documents.PageContent GetAttachmentPage(System.Printing.PrintCapabilities capabilities, string title, IEnumerable<System.Windows.Controls.StackPanel> attachmentList)
        {
            var pageContent = GetEmptyPage(capabilities);

            SetPageHeader(pageContent, title);

            double curTop = _printMarginTopWithHeader;

            foreach (var item in attachmentList)
            {
                // Position is set through Margin rather than FixedPage.SetTop. Heights 65 and 40
                // give tops 75 and 140, and the next free line is at 180.
                item.Margin = new Thickness(_printMarginLeft, curTop, 0, 0);
                pageContent.Children.Add(item);
                curTop += item.Height;
            }

            var page = new System.Windows.Documents.PageContent();
            ((System.Windows.Markup.IAddChild)page).AddChild(pageContent);

            return page;
        }

        /// <summary>
        /// Centered title line across the content width at top 50, filling the 25-high header strip
        /// above the content.
        /// </summary>
        private void SetPageHeader(System.Windows.Documents.FixedPage fixedPage, string header)
        {

            var headerBlock = new System.Windows.Controls.TextBlock
            {
                FontSize = 18,
                Text = header,
                Width = _pageContentWidth,
                TextAlignment = TextAlignment.Center
            };

            fixedPage.Children.Add(headerBlock);
            System.Windows.Documents.FixedPage.SetTop(headerBlock, _printMarginTop);
            System.Windows.Documents.FixedPage.SetLeft(headerBlock, _printMarginLeft);

        }

        /// <summary>
        /// Adds a footer to every page already in the document, schema pages included: an optional
        /// 'page (total)' line and a small block with saved time, checksum and file name.
        /// </summary>
        private void SetPageFooter(System.Windows.Documents.FixedDocument document, ProjectViewModel project, bool printPagination, uint checksum)
        {
            // Both footer items start at extentHeight − 50 − 40, which is 1010 on an 1100-high
            // page, so they share the same top line.
            double curDocumentageDataListHeight = _extentHeight - _printMarginBottom - _footerHeight;
            var i = 1;
            var pageCount = document.Pages.Count;

            foreach (var page in document.Pages)
            {
                if (printPagination)
                {
                    // Numbering starts at 1, so page 3 of 7 reads '3 (7)'. i only advances when
                    // pagination is printed.
                    var paginationBlock = new System.Windows.Controls.TextBlock { FontSize = 18, Text = $"{i++} ({pageCount})", Width = _pageContentWidth, TextAlignment = TextAlignment.Center };

                    System.Windows.Documents.FixedPage.SetTop(paginationBlock, curDocumentageDataListHeight);
                    System.Windows.Documents.FixedPage.SetLeft(paginationBlock, _printMarginLeft);

                    page.Child.Children.Add(paginationBlock);
                }


                var projectInfoPanel = new System.Windows.Controls.StackPanel();

                // Saved time in the same local format as the information page; it is empty when
                // the project has no SavedAt.
                var savedAt = project.Project.SavedAt?.ToLocalTime().ToString("yyyy-MM-dd HH:mm ('GMT'zz)") ?? string.Empty;

                projectInfoPanel.Children.Add(new System.Windows.Controls.TextBlock { Text = Features.PrintProject.Resources.PrintProjectRes.ProjectSavedAt + ": " + savedAt, FontSize = 8 });

                projectInfoPanel.Children.Add(new System.Windows.Controls.TextBlock { Text = $"{Features.PrintProject.Resources.PrintProjectRes.Checksum}: {checksum}", FontSize = 8 });

                projectInfoPanel.Children.Add(new System.Windows.Controls.TextBlock { Text = $"{Features.PrintProject.Resources.PrintProjectRes.Filename}: {project.Name}", FontSize = 8 });


                System.Windows.Documents.FixedPage.SetTop(projectInfoPanel, curDocumentageDataListHeight);
                System.Windows.Documents.FixedPage.SetLeft(projectInfoPanel, _printMarginLeft);

                page.Child.Children.Add(projectInfoPanel);
            }
        }

        /// <summary>
        /// Blank fixed page sized to the imageable area; margins come only from the positions given
        /// to its children.
        /// </summary>
        private System.Windows.Documents.FixedPage GetEmptyPage(System.Printing.PrintCapabilities capabilities)
        {
            return new System.Windows.Documents.FixedPage
            {
                Width = capabilities.PageImageableArea.ExtentWidth,
                Height = capabilities.PageImageableArea.ExtentHeight
            };
        }

        /// <summary>
        /// Search results are shown in the search result tool window.
        /// </summary>
        private void ActivateSearchResultWindow(SearchResultMessage obj)
        {
            viewModel_ActivateToolWindow(ViewModel.SearchResult);
        }

        /// <summary>
        /// Activates the tool window in the docking manager. If the resulting active layout item is
        /// an anchorable, Show makes it visible again in case it was hidden.
        /// </summary>
        private void viewModel_ActivateToolWindow(ToolWindowViewModel toolWindow)
        {
            DockManager.ActiveContent = toolWindow;
            if (DockManager.Layout.ActiveContent is LayoutAnchorable activeLayoutAnchorable)
                activeLayoutAnchorable.Show();
        }

        /// <summary>
        /// Reports that the message's master unit could not be added in stand-alone master mode;
        /// the unit name fills the format placeholder.
        /// </summary>
        private static void ShowFailedToAddUnitAsStandAloneMasterModeErrorMessage(ShowFailedToAddUnitAsStandAloneMasterModeErrorMessage message)
        {
            WpfMessageBox.Show(string.Format(MainWindowRes.FailedToAddUnitAsStandAloneMasterModeErrorMessage, message.MasterUnit.Name),
                                CommonRes.StandAloneMaster, WpfMessageBoxButton.OK, WpfMessageBoxImage.Information, WpfMessageBoxResult.OK);
        }

        /// <summary>
        /// Explains stand-alone master mode; no field of the message is shown.
        /// </summary>
        private static void ShowStandAloneMasterModeSelectionInfoMessage(ShowStandAloneMasterModeSelectionInfoMessage message)
        {
            WpfMessageBox.Show(MainWindowRes.StandAloneMasterModeSelectionInformationText,
                                CommonRes.StandAloneMaster, WpfMessageBoxButton.OK, WpfMessageBoxImage.Information, WpfMessageBoxResult.OK);
        }

        /// <summary>
        /// Stop icon, naming the unit whose selection was refused.
        /// </summary>
        private static void ShowInvalidStandAloneMasterModeSelectionAlertMessage(ShowInvalidStandAloneMasterModeSelectionErrorMessage message)
        {
            WpfMessageBox.Show(string.Format(MainWindowRes.InvalidStandAloneMasterModeSelectionAlertTextFormat, message.CurrentUnit.Name),
                                CommonRes.StandAloneMaster, WpfMessageBoxButton.OK, WpfMessageBoxImage.Stop, WpfMessageBoxResult.OK);
        }

        private static void ShowProjectMasterUnitIsRequiredByComponentsInSchemaMessage(ProjectMasterUnitIsRequiredByComponentsInSchemaMessage message)
        {
            // Newlines in BoxDescription become ' - ', so each component fits on one line.
            // Descriptions are sorted, duplicates collapse through Distinct, and the rest are
            // listed one per line in the warning.
            IEnumerable<string> components = message
                                                .CheckResult
                                                .ComponentsWithoutRequiredMasterUnit
                                                .OrderBy(c => c.BoxDescription.Replace("\n", " - "))
                                                .Select(c => c.BoxDescription.Replace("\n", " - "))
                                                .Distinct();

            WpfMessageBox.Show(string.Format(MainWindowRes.ProjectMasterUnitIsRequiredByComponentsInSchemaMessage_MessageBoxTextFormat, 
                                        message.ProjectMasterUnit.Name,
                                        String.Join("\n", components)),
                                MainWindowRes.ProjectMasterUnitIsRequiredByComponentsInSchemaMessage_Caption,
                                WpfMessageBoxButton.OK, WpfMessageBoxImage.Warning, WpfMessageBoxResult.OK);
        }

        private static void ShowComponentIsMissingRequiredMasterUnitMessage(ComponentsAreMissingRequiredMasterUnitMessage message)
        {
            // Each line is the one-line description plus the names of the required master unit
            // types. The names are looked up by id in the component's own firmware, or in the
            // checked firmware when the component has none. A component needing types named A and
            // B reads 'description (label: A, B)'.
            var componentsList = message.CheckResult.ComponentsWithoutRequiredMasterUnit
                                .OrderBy(c => c.BoxDescription.Replace("\n", " - "))
                                .Select(c => c.BoxDescription.Replace("\n", " - ") +
                                            " (" + MainWindowRes.RequiredMasterUnits + ": " +
                                                string.Join(", ", c.Info.Firmware == null ?
                                                        message.CheckResult.Firmware.UnitTypes.Where(u => c.Info.RequiredMasterUnitTypeIds.Contains(u.Id)).Select(ut => ut.Name).ToArray() :
                                                        c.Info.Firmware.UnitTypes.Where(u => c.Info.RequiredMasterUnitTypeIds.Contains(u.Id)).Select(ut => ut.Name).ToArray()) + ")")
                                .Distinct();

            // The wording depends on whether all listed components are placed in a schema or at
            // least one is not.
            string text = message.CheckResult.ComponentsWithoutRequiredMasterUnit.All(c => c.IsPlacedInSchema) ?
                    string.Format(MainWindowRes.ComponentIsMissingRequiredMasterUnitMessage_TextFormat_AllPlacedInSchema, String.Join("\n", componentsList)) :
                    string.Format(MainWindowRes.ComponentIsMissingRequiredMasterUnitMessage_TextFormat_NotPlacedInSchema, String.Join("\n", componentsList));

            WpfMessageBox.Show(text, MainWindowRes.ComponentIsMissingRequiredMasterUnitMessage_Caption,
                                WpfMessageBoxButton.OK, WpfMessageBoxImage.Warning, WpfMessageBoxResult.OK);
        }

        /// <summary>
        /// Non-modal progress dialog owned by this window; the message supplies the text and
        /// whether a progress bar is shown.
        /// </summary>
        private void ShowProgressDialog(ShowProgressDialogMessage message)
        {
            var progressDialog = new Dialogs.ProgressDialog
            {
                DataContext = new ProgressDialogViewModel
                {
                    Message = message.Message,
                    ShowProgressBar = message.ShowProgressBar,
                },
                Owner = this
            };

            progressDialog.Show();
        }

        /// <summary>
        /// The default button is No; only an explicit Yes runs ResetPropertyValuesToDefaultCommand
        /// on the request's properties.
        /// </summary>
        private void ShowResetPropertyValuesDialogRequest(ResetInvalidPropertyValuesConfirmDialogRequest request)
        {
            var result = WpfMessageBox.Show(MainWindowRes.ResetInvalidPropertyValuesConfirmDialog_Message,
                MainWindowRes.ResetInvalidPropertyValuesConfirmDialog_Title, WpfMessageBoxButton.YesNo,
                WpfMessageBoxImage.Warning, WpfMessageBoxResult.No);

            if (result == WpfMessageBoxResult.Yes)
                Command(new Commands.ResetPropertyValuesToDefaultCommand { Properties = request.Properties });


        }

        private void ShowPasteIssueResolveDialogWhenRequested()
        {
            RegisterMessage<ResolvePasteIssuesDialogViewModel.ShowMessage>(ShowPasteIssuesResolveDialog);
        }

        /// <summary>
        /// Each message gets a new dialog view model, which is initialized before the modal dialog
        /// opens centered over this window.
        /// </summary>
        private void ShowPasteIssuesResolveDialog(ResolvePasteIssuesDialogViewModel.ShowMessage message)
        {
            var viewModel = new ResolvePasteIssuesDialogViewModel(message.Issues, message.PasteCommand);
            viewModel.Init();

            var dialog = new ResolvePasteIssuesDialog
            {
                DataContext = viewModel,
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };

            dialog.ShowDialog();
        }

        /// <summary>
        /// Asks for an .ebs path, with 'New Snippet.ebs' as the default name; cancelling does
        /// nothing.
        /// </summary>
        private void ShowSaveSnippetDialog(ShowSaveSnippetDialog message)
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                AddExtension = true,
                DefaultExt = ".ebs",
                Filter = "EvveTra snippets (.ebs)|*.ebs",
                FileName = "New Snippet.ebs"
            };

            bool? result = dialog.ShowDialog(this);

            if (result == true)
            {
                try
                {
                    // Saves the selected items to the chosen file, with IgnoreComponentsInSchema
                    // set to false.
                    Command(new SaveSnippetCommand()
                    {
                        Path = dialog.FileName,
                        SelectedItems = message.SelectedItems,
                        IgnoreComponentsInSchema = false
                    });
                }
                catch (Features.CopyPaste.ContainsBannedComponentException ex)
                {
                    // A banned component in the selection is reported as a warning with the
                    // exception text; any other exception from the command propagates.
                    WpfMessageBox.Show(ex.Message, SaveSnippetCommandResources.ContainsBannedComponentException_MessageTitle, WpfMessageBoxButton.OK, WpfMessageBoxImage.Warning, WpfMessageBoxResult.OK);
                }
            }
        }

        private void ShowMessageBoxWhenRequested()
        {
            RegisterMessage<Events.ShowMessageBox>(ShowMessageBox);
        }

        /// <summary>
        /// Dispatcher.Invoke runs the box on this window's thread and blocks the caller until it
        /// returns, so a message sent from another thread is still shown on the UI thread.
        /// </summary>
        private void ShowMessageBox(Events.ShowMessageBox message)
        {
            Dispatcher.Invoke((Events.ShowMessageBox e) =>
            {
                WpfMessageBox.Show(e.Text, e.Title, e.Button, e.Image, e.DefaultResult);
            },
            System.Windows.Threading.DispatcherPriority.Normal, message);
        }

        /// <summary>
        /// Same as the overload above, for ShowMessageBoxMessage, which carries the same box
        /// fields.
        /// </summary>
        private void ShowMessageBox(ShowMessageBoxMessage message)
        {
            Dispatcher.Invoke((ShowMessageBoxMessage e) =>
            {
                WpfMessageBox.Show(e.Text, e.Title, e.Button, e.Image, e.DefaultResult);
            },
            System.Windows.Threading.DispatcherPriority.Normal, message);
        }

        /// <summary>
        /// Opens a new non-modal finder window for each request.
        /// </summary>
        private void ShowWDUFinderWindow(ShowWDUFinderWindowMessage message)
        {
            var window = new Dialogs.WDUFinderWindow();
            window.Show();
        }
        /// <summary>
        /// The firmware check at start installed a newer released bundle.
        /// </summary>
        private void ShowFirmwareUpdateInfo(FirmwareUpgradedMessage message)
        {
            // BeginInvoke queues the dialog on the UI thread and returns at once. The dialog shows
            // the installed bundle version and the configured update link.
            Dispatcher.BeginInvoke(new Action(() => new Dialogs.FirmwareUpdateInfoDialog(new Queries.FirmwareCheckResult
            {
                InstalledVersion = message.FirmwareBundle.Version.ToString(),
                Link = Settings.Default.VersionUpdateInfoLink
            }).Show()));
        }

        /// <summary>
        /// The first start of a Studio version tells once what changed in it.
        /// </summary>
        private static void ShowStudioVersionUpdateInfo()
        {
            // Keyed by the executing assembly's full version string.
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (Settings.Default.HasReadVersionChangesInVersion == version)
                return;

            // The version is saved before the dialog opens, so the note appears once per version
            // even if the dialog is closed at once or the application quits.
            Settings.Default.HasReadVersionChangesInVersion = version;
            Settings.Default.Save();
            new Dialogs.StudioVersionUpdateInfoDialog(Settings.Default.VersionUpdateInfoLink).Show();
        }

        /// <summary>
        /// Modal about box owned by this window.
        /// </summary>
        private void viewModel_AboutBoxRequested()
        {
            var aboutBox = new EvveTra.Studio.Dialogs.AboutBox.AboutBox(this);
            aboutBox.ShowDialog();
        }

        /// <summary>
        /// The default is No. The unit is shown as 'name (id)' and removed from the project only on
        /// Yes.
        /// </summary>
        private void viewModel_RemoveUnitConfirmationRequested(UnitViewModel unit, ProjectViewModel project)
        {
            var result = WpfMessageBox.Show(string.Format(MainWindowRes.ConfirmUnitRemovalText, $"{unit.DisplayName} ({unit.Id})"),
                MainWindowRes.ConfirmUnitRemovalTitle, WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Question, WpfMessageBoxResult.No);

            if (result == WpfMessageBoxResult.Yes)
                project.RemoveUnit(unit);
        }

        /// <summary>
        /// A designer with no title shows an empty name in the question; only Yes removes it.
        /// </summary>
        private void viewModel_RemoveSchemaRequested(SchemaDesignerViewModel designerToRemove)
        {
            var result = WpfMessageBox.Show(string.Format(MainWindowRes.ConfirmSchemaRemovalText, designerToRemove.Title ?? ""),
                MainWindowRes.ConfirmSchemaRemovalTitle, WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Question, WpfMessageBoxResult.No);

            if (result == WpfMessageBoxResult.Yes)
                ViewModel.RemoveDesigner(designerToRemove);
        }

        /// <summary>
        /// Always closes the current info window, then opens a new one with the stored view model
        /// unless closeWindow is set, so repeated requests replace the window rather than stack
        /// windows.
        /// </summary>
        private void InfoWindowNoVmRequested(bool closeWindow)
        {
            HideInfoWindow();

            if (!closeWindow)
                ShowInfoWindow();
        }

        private void ShowInfoWindow()
        {
            // Creates the info window on the UI thread, owned by this window, with the current
            // InfoWindowViewModel.
            Dispatcher.Invoke((InfoWindowViewModel e) =>
            {
                InfoWindow = new InfoWindow(InfoWindowViewModel) { Owner = this };
                InfoWindow.Show();
            },
            System.Windows.Threading.DispatcherPriority.Normal, InfoWindowViewModel);

        }

        private void HideInfoWindow()
        {
            // Closes and forgets the current window on the UI thread; with none open it only
            // clears the property.
            Dispatcher.Invoke((InfoWindowViewModel e) =>
            {
                InfoWindow?.Close();
                InfoWindow = null;
            },
            System.Windows.Threading.DispatcherPriority.Normal, InfoWindowViewModel);

        }

        private void viewModel_InfoWindowRequested(InfoWindowViewModel viewModel, bool closeWindow)
        {
            // The view model is stored first because ShowInfoWindow reads the property.
            InfoWindowViewModel = viewModel;
            InfoWindowNoVmRequested(closeWindow);
        }

        private void viewModel_ResetToolWindowLayoutRequested()
        {
            // Loads the default dock layout, then the window bounds captured at initialization. An
            // empty default or an empty capture changes nothing.
            LoadDockLayout(GetDefaultDockLayout());
            SetWindowLayout(CurrentWindowLayout);
        }

        private void viewModel_InformUserOfProjectFirmwareUpgradeRequested(string oldVersion, string newVersion)
        {
            WpfMessageBox.Show(string.Format(MainWindowRes.ProjectLibraryWillBeUpgradedInformationText,
                                                oldVersion, newVersion),
                MainWindowRes.ProjectLibraryWillBeUpgradedInformationTitle, WpfMessageBoxButton.OK,
                WpfMessageBoxImage.Information, WpfMessageBoxResult.OK);
        }

        private void viewModel_InvalidChannelDirectionChangeOccurred(HardwareTypeSupportViewModel removedHardwareSupport,
                                                                        ChannelViewModel channel,
                                                                        Model.ChannelDirection nodeDirection,
                                                                        Model.ChannelDirection newChannelDirection)
        {
            // Placeholders in order: hardware type, channel name, unit name, then the new
            // direction and the node's direction, both in lower case.
            WpfMessageBox.Show(string.Format(MainWindowRes.HardwareSupportRemovalLeadToInvalidDirectionChangeErrorText, removedHardwareSupport.HardwareTypeName,
                                        channel.Name,
                                        channel.UnitChannelGroup.Unit.Name,
                                        ChannelViewModel.GetChannelDirectionText(newChannelDirection).ToLower(),
                                        ChannelViewModel.GetChannelDirectionText(nodeDirection).ToLower()),
                MainWindowRes.HardwareSupportRemovalLeadToInvalidDirectionChangeErrorTitle, WpfMessageBoxButton.OK,
                WpfMessageBoxImage.Error, WpfMessageBoxResult.OK);
        }

        /// <summary>
        /// The window handle exists only once the source is initialized, so USB notifications are
        /// registered here and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            if (PresentationSource.FromVisual(this) is HwndSource hwndSource)
            {
                _usbDeviceChangeDetector.RegisterUsbNotification(hwndSource);
            }
        }

        /// <summary>
        /// Each USB device change rescans the interfaces.
        /// </summary>
        private void OnUsbDevicesChanged(object? sender, EventArgs e)
        {
            _interfaceScanner.ScanInterfaces();
        }

        /// <summary>
        /// Captures width, height, left and top as unformatted XML. It has no ismax attribute, so
        /// restoring it maximizes only when the bounds are off screen.
        /// </summary>
        private void SaveCurrentWindowState()
        {
            CurrentWindowLayout = new System.Xml.Linq.XElement("WindowLayout",
                                            new System.Xml.Linq.XAttribute("width", Width),
                                            new System.Xml.Linq.XAttribute("height", Height),
                                            new System.Xml.Linq.XAttribute("left", Left),
                                            new System.Xml.Linq.XAttribute("top", Top)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Window bounds first, then the dock layout.
        /// </summary>
        private void LoadWindowState()
        {
            LoadWindowLayout();
            LoadToolWindowLayout();
        }

        private void LoadToolWindowLayout()
        {
            // Start with default layout
            LoadDockLayout(GetDefaultDockLayout());

            // The saved layout is applied over the default one; when it is empty the default
            // stays.
            var lastSavedLayout = Settings.Default.DockWindowLayout;
            try
            {
                if (!string.IsNullOrEmpty(lastSavedLayout))
                    LoadDockLayout(lastSavedLayout);

            }
            catch (Exception ex)
            {
                // A failed load is logged with the saved XML in the message; if the logger throws,
                // the exception goes to the console. The default layout is then loaded again over
                // whatever was partly applied.
                var exception = new Exception(string.Format(MainWindowRes.LayoutLoadFailed, ex.Message, lastSavedLayout), ex);
                try
                {
                    _logger.LogError(exception, exception.Message);
                }
                catch
                {
                    Console.WriteLine(exception);
                }

                // Use default layout
                LoadDockLayout(GetDefaultDockLayout());
            }
        }

        private static string GetDefaultDockLayout()
        {
            return Settings.Default.DefaultDockWindowLayout;
        }

        /// <summary>
        /// Deserializes AvalonDock layout XML into DockManager; an empty string leaves the current
        /// layout as it is.
        /// </summary>
        private void LoadDockLayout(string xmlLayout)
        {
            if (string.IsNullOrEmpty(xmlLayout))
                return;

            var serializer = new XmlLayoutSerializer(DockManager);
            using var stringReader = new StringReader(xmlLayout);
            serializer.Deserialize(stringReader);
        }

        private void LoadWindowLayout()
        {
            SetWindowLayout(Settings.Default.WindowLayout);
        }

        private void viewModel_SaveSettings()
        {
            // Raised by ExitStudio just before it shuts the application down.
            _exiting = true;
            SaveSettings();
        }

        /// <summary>
        /// Writes the window and dock layouts into Settings, then persists them.
        /// </summary>
        private void SaveSettings()
        {
            // The layouts must be copied into the settings object before Save writes it out.
            SaveWindowState();
            Settings.Default.Save();
        }

        private void SaveWindowState()
        {
            SaveToolWindowLayout();
            SaveWindowLayout();
        }

        private void SaveToolWindowLayout()
        {
            // Serializes the dock layout into memory. The stream is rewound to 0 before reading;
            // otherwise ReadToEnd would start at the end and return an empty string.
            var xmlLayout = new MemoryStream();

            var xmlLayoutSerializer = new XmlLayoutSerializer(DockManager);
            xmlLayoutSerializer.Serialize(xmlLayout);

            xmlLayout.Position = 0;
            var xmlReader = new StreamReader(xmlLayout);

            var serializedWindows = xmlReader.ReadToEnd();

            Settings.Default.DockWindowLayout = serializedWindows;
        }

        private void SaveWindowLayout()
        {
            // Unlike SaveCurrentWindowState, this also records whether the window is maximized, as
            // the ismax attribute.
            bool ismax = WindowState == WindowState.Maximized;
            Settings.Default.WindowLayout = new System.Xml.Linq.XElement("WindowLayout",
                                            new System.Xml.Linq.XAttribute("width", Width),
                                            new System.Xml.Linq.XAttribute("height", Height),
                                            new System.Xml.Linq.XAttribute("left", Left),
                                            new System.Xml.Linq.XAttribute("top", Top),
                                            new System.Xml.Linq.XAttribute("ismax", ismax)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Applies a WindowLayout XML. Each attribute that is present overrides the current bound
        /// and is parsed with the invariant culture, matching how XAttribute writes doubles.
        /// Off-screen bounds or ismax=true maximize the window; otherwise the rectangle is shrunk
        /// to fit the virtual screen.
        /// </summary>
        private void SetWindowLayout(string layout)
        {
            if (string.IsNullOrEmpty(layout))
                return;

            var xml = System.Xml.Linq.XElement.Parse(layout);
            var leftAttr = xml.Attribute("left");
            var topAttr = xml.Attribute("top");
            var widthAttr = xml.Attribute("width");
            var heightAttr = xml.Attribute("height");
            var ismaxAttr = xml.Attribute("ismax");

            // Starts from the current size at origin 0,0; attributes missing from the XML keep
            // these values.
            var r = new Rect(0, 0, Width, Height);

            // Load Left/Top/Width/Height
            if (leftAttr != null)
                r.X = double.Parse(leftAttr.Value, global::System.Globalization.CultureInfo.InvariantCulture);
            if (topAttr != null)
                r.Y = double.Parse(topAttr.Value, global::System.Globalization.CultureInfo.InvariantCulture);
            if (widthAttr != null)
                r.Width = double.Parse(widthAttr.Value, global::System.Globalization.CultureInfo.InvariantCulture);
            if (heightAttr != null)
                r.Height = double.Parse(heightAttr.Value, global::System.Globalization.CultureInfo.InvariantCulture);

            // Check LoadPosition
            if (IsOutOfScreenPosition(r) || (ismaxAttr != null && bool.Parse(ismaxAttr.Value)))
            {
                // The parsed bounds are still assigned below while the window is maximized.
                WindowState = WindowState.Maximized;
            }
            else
            {
                r = SizeToFit(r);
            }

            // Set settings
            Left = r.Left;
            Top = r.Top;
            Width = r.Width;
            Height = r.Height;
        }

        // Size the window to fit if it is outside the virtual screen
        public static System.Windows.Rect SizeToFit(System.Windows.Rect location)
        {
            // Shrinks the width when the right edge passes the virtual screen's right edge. On a
            // screen from 0 to 1920, left 1500 with width 600 (right 2100) becomes width 600 − 180
            // = 420. The position is never moved, and a result of zero or less leaves the width
            // unchanged.
            if (location.Right > System.Windows.SystemParameters.VirtualScreenWidth + System.Windows.SystemParameters.VirtualScreenLeft)
            {
                var w = location.Width - (location.Right - (System.Windows.SystemParameters.VirtualScreenWidth + System.Windows.SystemParameters.VirtualScreenLeft));
                if (w > 0)
                {
                    location.Width = w;
                }
            }

            // Same for the bottom edge against the virtual screen's bottom.
            if (location.Bottom > System.Windows.SystemParameters.VirtualScreenHeight + System.Windows.SystemParameters.VirtualScreenTop)
            {
                var h = location.Height - (location.Bottom - (System.Windows.SystemParameters.VirtualScreenHeight + System.Windows.SystemParameters.VirtualScreenTop));
                if (h > 0)
                {
                    location.Height = h;
                }
            }

            return location;
        }

        /// <summary>
        /// Off screen means wholly beyond one side of the virtual screen: left past its right edge,
        /// right before its left edge, or the same two tests vertically. On a 0 to 1920 screen,
        /// left 2000 is off screen, while a window that is only partly visible counts as on screen.
        /// </summary>
        private bool IsOutOfScreenPosition(Rect location)
        {
            double left = location.Left;
            double top = location.Top;
            double right = location.Right;
            double bottom = location.Bottom;
            if (left > System.Windows.SystemParameters.VirtualScreenWidth +
                System.Windows.SystemParameters.VirtualScreenLeft ||
                right < System.Windows.SystemParameters.VirtualScreenLeft)
            {
                return true;
            }

            if (top > System.Windows.SystemParameters.VirtualScreenHeight +
                System.Windows.SystemParameters.VirtualScreenTop ||
                bottom < System.Windows.SystemParameters.VirtualScreenTop)
            {
                return true;
            }

            return false;
        }

        private void viewModel_StudioPreferencestWindowRequested(ViewModels.StudioPreferencesWindow.StudioPreferencesWindowViewModel viewModel)
        {
            // Modal, owned by this window.
            var studioPreferencesWindow = new Dialogs.StudioPreferencesWindow(viewModel) { Owner = this };
            studioPreferencesWindow.ShowDialog();
        }

        private void viewModel_PrintWindowRequested(ViewModels.Print.PrintWindowViewModel viewModel)
        {
            var printWindow = new Dialogs.PrintWindow(viewModel) { Owner = this };
            printWindow.ShowDialog();
        }

        private void viewModel_RemovePortalConfirmationRequested(PortalInfoViewModel portal, ProjectViewModel project)
        {
            // Unlike unit removal, the default button here is Yes; the portal is still removed
            // only on Yes.
            var result = WpfMessageBox.Show(string.Format(MainWindowRes.RemovePortalConfirmationMessageText, portal.Name),
                MainWindowRes.RemovePortalConfirmationMessageTitle, WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Question, WpfMessageBoxResult.Yes);

            if (result == WpfMessageBoxResult.Yes)
                project.RemovePortal(portal);
        }

        private void viewModel_RemoveSignalConfirmationRequested(SignalInfoViewModel signal, PortalInfoViewModel portal, ProjectViewModel project)
        {
            // Names the signal and its portal, with Yes as the default button; on Yes the signal
            // is removed from that portal.
            var result = WpfMessageBox.Show(string.Format(MainWindowRes.RemoveSignalConfirmationMessageText, signal.Name, portal.Name),
                MainWindowRes.RemoveSignalConfirmationMessageTitle, WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Question, WpfMessageBoxResult.Yes);

            if (result == WpfMessageBoxResult.Yes)
                project.RemoveSignal(signal, portal);
        }

        private void ShowMasterUnitAlreadySetAlert(UnitViewModel currentMasterUnit)
        {
            // Error naming the current master as 'name (id)'. It is reached both from the view
            // model event and from the messenger message.
            WpfMessageBox.Show(string.Format(MainWindowRes.MasterUnitAlreadySetErrorMessageText, $"{currentMasterUnit.Name} ({currentMasterUnit.Id})"),
                MainWindowRes.MasterUnitAlreadySetErrorMessageTitle, WpfMessageBoxButton.OK, WpfMessageBoxImage.Error, WpfMessageBoxResult.OK);
        }

        private void MainWindow_Closed(object? sender, EventArgs e)
        {
            // Releases the view model and the keyboard subscriptions and stops animations after
            // the window has closed.
            ViewModel.DisposeIfNotNull();
            _keyDownSubscription.DisposeIfNotNull();
            _keyUpSubscription.DisposeIfNotNull();
            AnimationManager.StopAnimating();
        }

        private void viewModel_SendFakeISOAddressClaimRequested(SendFakeISOAddressClaimDialogViewModel viewModel)
        {
            // Non-modal dialog for the given view model, without an owner.
            var dialog = new Dialogs.SendFakeISOAddressClaimDialog(viewModel);
            dialog.Show();
        }

        private void viewModel_ShowFirmwareManagerMenuItemClicked(FirmwareManagerViewModel viewModel)
        {
            // Modal firmware manager for the given view model.
            new Dialogs.FirmwareManagerWindow(viewModel).ShowDialog();
        }

        private void Window_Initialized(object? sender, EventArgs e)
        {
            // The bounds the window has at initialization are captured before the saved ones are
            // applied, so reset-layout can return to them.
            SaveCurrentWindowState();
            LoadWindowState();
        }

        private void Window_Loaded(object? sender, RoutedEventArgs e)
        {
            // Version notes are checked once the window has loaded.
            ShowStudioVersionUpdateInfo();
        }

        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            // The shutdown that ExitStudio starts closes this window once more; the exit has been
            // decided then.
            if (_exiting)
                return;

            // ExitStudio raises SaveSettingsRequested, which sets _exiting, so the later close
            // from the shutdown passes the check above.
            ViewModel?.ExitStudio();
            // Before that the window does not close through this event; ExitStudio on the view
            // model decides whether and how the application ends.
            e.Cancel = true;
        }

        private void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {

            // Logs the exception object when it is an Exception; otherwise the logged exception is
            // null.
            _logger.LogError(e.ExceptionObject as Exception, $"currentDomain: Unhandled Exception {e.ExceptionObject as Exception}");

        }
        /// <summary>
        /// Turns KeyDown and KeyUp into observables and sends each key as an Events.KeyDown or
        /// Events.KeyUp message, so other components can react to keys that reach this window
        /// without holding a reference to it.
        /// </summary>
        private void PassOnKeyboardEvents()
        {
            var keyDownEvents = System.Reactive.Linq.Observable.FromEventPattern<System.Windows.Input.KeyEventHandler,
                    System.Windows.Input.KeyEventArgs>(
                    handler => KeyDown += handler,
                    handler => KeyDown -= handler);

            // Disposing this subscription removes the handler from KeyDown again; the KeyUp
            // subscription below works the same way.
            _keyDownSubscription = keyDownEvents.Subscribe(x =>
            {
                Messenger.Send(new Events.KeyDown { Key = x.EventArgs.Key });
            });

            var keyUpEvents = System.Reactive.Linq.Observable.FromEventPattern<System.Windows.Input.KeyEventHandler,
                    System.Windows.Input.KeyEventArgs>(
                    handler => KeyUp += handler,
                    handler => KeyUp -= handler);

            _keyUpSubscription = keyUpEvents.Subscribe(x =>
            {
                Messenger.Send(new Events.KeyUp { Key = x.EventArgs.Key });
            });
        }

        private void InterfaceComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }
    }
}
