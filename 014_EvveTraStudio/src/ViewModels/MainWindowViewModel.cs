/*
 * Main window view model that drives the open, save, close and exit flow of one project and keeps
 * the tool windows, schema designers and commands in step with it. Project state changes arrive as
 * ProjectManager.ProjectChanged events; an open ends in SetUpProject and SetProject, which build a
 * ProjectViewModel and store it in the static CurrentProject through the Project property. A
 * PropertyObserver on Project then re-registers project events and hands the new project to the
 * explorer, search and log tool windows. Save paths share CanCloseProject, SaveProject and
 * TryResolveSaveError, and signal success through a shared flag. Parameter groups from the
 * communicator are moved onto the dispatcher and, while system status viewing is on, light up
 * channel entry animations. The constructor only wires dependencies; Init must run afterwards, and
 * its order matters.
 */
using AutoMapper;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.NetworkControl;
using EvveTra.Communication.Ports;
using EvveTra.Communication.Services;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Installer.UpdateManager;
using EvveTra.Studio.Commands;
using EvveTra.Studio.Commands.Projects;
using EvveTra.Studio.Contexts;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.Events;
using EvveTra.Studio.Features.ComponentToolbox;
using EvveTra.Studio.Features.CopyPaste;
using EvveTra.Studio.Features.Export.Commands;
using EvveTra.Studio.Features.ProjectExplorer;
using EvveTra.Studio.Features.SchemaHandling;
using EvveTra.Studio.Features.SendConfiguration;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Model;
using EvveTra.Studio.Models;
using EvveTra.Studio.Properties;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels.ComponentToolbox;
using EvveTra.Studio.ViewModels.InfoWindow;
using EvveTra.Studio.ViewModels.LogViewer;
using EvveTra.Studio.ViewModels.Print;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.ViewModels.SearchResult;
using EvveTra.Studio.ViewModels.SetUnitIdWindow;
using EvveTra.Studio.ViewModels.Statistics;
using EvveTra.Studio.ViewModels.StudioPreferencesWindow;
using EvveTra.Studio.ViewModels.UnsetMaster;
using EvveTra.Windows.Core;
using FileService.Contract.Dtos;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using EvveTra.Windows.Core.ErrorHandler;
using EvveTra.Wpf.Controls.Alerts;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using FileService.Contract;
using Semver;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Signal = EvveTra.Studio.Model.Signal;

namespace EvveTra.Studio.ViewModels
{
    using Math = System.Math;
    /// <summary>
    /// Construction stores services and subscribes to communicator and project manager events;
    /// everything that needs the firmware, the status row or the tool windows is built later by
    /// Init, so no command or tool window property is usable before Init has run.
    /// </summary>
    public class MainWindowViewModel : InfrastructureViewModel, IDisposable
    {
        private readonly ProjectManager _projectManager;
        private readonly RecentProjectsManager _recentProjectsManager;
        private readonly IErrorHandler _errorhandler;
        private readonly FileService.Client.INodesApi _nodesApi;
        private readonly AuthorizationService.Client.IUsersApi _usersApi;
        private readonly ProjectFileSyncService _projectFileSyncService;
        private readonly FileBrowserViewModel _fileBrowserViewModel;
        private readonly IStorageAdapter _storageAdapter;
        /// <summary>
        /// Backing field for ProjectIsLoading; it is true between the BeginOpen and EndOpen project
        /// events, so the window counts as having a project even while Project is null.
        /// </summary>
        private bool _projectIsLoading;
        /// <summary>
        /// Cleared at the start of SaveProject and set only after its save path finishes.
        /// SaveProject catches its own exceptions, so CanCloseProject reads this flag after
        /// awaiting it to learn whether the save worked.
        /// </summary>
        private bool _lastSaveSucceeded;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IUserContext _userContext;
        private readonly AccountSettingsViewModel _accountSettingsViewModel;

        private RelayCommand _resetToolWindowLayoutCommand;
        private RelayCommand _sendConfigurationCommand;
        private RelayCommand _activateSearchResultWindowCommand;
        private RelayCommand _activateStatisticsWindowCommand;
        private RelayCommand _activatePropertyEditorWindowCommand;
        private RelayCommand _activateComponentToolboxWindowCommand;
        private RelayCommand _activateProjectExplorerWindowCommand;
        private RelayCommand _activateLogViewerWindowCommand;
        private RelayCommand _setTestModeCommand;
        private RelayCommand _setNormalModeCommand;
        private RelayCommand _createNewProjectFromSystemCommand;
        private RelayCommand _setSystemUnitIdsCommand;
        private RelayCommand _unsetMasterCommand;
        private RelayCommand _studioPreferencesCommand;
        private RelayCommand _showFirmwareManagerCommand;
        private RelayCommand _sendFakeIsoAddressClaimCommand;
        private RelayCommand _wduFinderWindowCommand;
        private RelayCommand _toggleSystemStatusDisplayCommand;
        private RelayCommand _toggleExpandPortalsCommand;
        private RelayCommand _upgradeFirmwareCommand;
        private ProjectExplorerViewModel _projectExplorer;
        private ComponentToolboxViewModel _componentToolbox;
        private PropertyEditorViewModel _propertyEditor;
        private SearchResultViewModel _searchResult;
        private StatusRowViewModel _statusRow;
        private StatisticsViewModel _statistics;
        private LogViewerViewModel _logViewer;
        private ProjectInfoViewModel _projectInfo;
        private AccountInfoViewModel _accountInfo;
        private ObservableCollection<ToolWindowViewModel> _documentToolWindows;
        private ObservableCollection<ToolWindowViewModel> _anchorableToolWindows;
        /// <summary>
        /// Each entry routes a SelectedItem change to SetGlobalSelection. CreateToolWindows
        /// replaces the whole list, so it must run before any schema designer is registered through
        /// RegisterSchemaDesignerEvents.
        /// </summary>
        private List<PropertyObserver<SelectorToolWindowViewModel>> _selectionObservers;
        /// <summary>
        /// Watches this view model's Project; its handler re-registers project events and updates
        /// the tool windows. Dispose unregisters it.
        /// </summary>
        private PropertyObserver<MainWindowViewModel> _observer;
        /// <summary>
        /// Recreated by CreateProjectFirmwareObserver for each new project and set to null when
        /// there is none, so at most one project's CurrentFirmware is watched at a time.
        /// </summary>
        private PropertyObserver<ProjectViewModel> _projectFirmwareObserver;
        private CommunicatorViewModel _communicator;
        private readonly InterfaceScanner _interfaceScanner;
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly EvveTra.Infrastructure.Cloud.Common.Settings _cloudSettings;
        private readonly IFirmwareManager _firmwareManager;
        private readonly FirmwareExportService _firmwareExporterService;
        /// <summary>
        /// Static and hiding the base member, so every instance of this class shares one current
        /// project; the Project property reads and writes this field.
        /// </summary>
        public static new ProjectViewModel CurrentProject;
        private SchemaDesignerViewModel _activeSchemaDesigner;
        private ObservableCollection<Language> _languages;
        private bool _isViewingSystemStatus;
        private RelayCommand _showAboutBoxCommand;

        /// <summary>
        /// Only assigns dependencies and subscribes to events. Init has to be awaited afterwards
        /// before the window uses any tool window, command or status row.
        /// </summary>
        public MainWindowViewModel(IUserContext userContext, ProjectManager projectManager, FileBrowserViewModel fileBrowserViewModel, AccountSettingsViewModel accountSettingsViewModel, CommunicatorViewModel communicator, InterfaceScanner interfaceScanner, IDialogService dialogService, IEventAggregator eventAggregator, StartPageViewModel startPageViewModel, EvveTra.Infrastructure.Cloud.Common.Settings cloudSettings, IFirmwareManager firmwareManager, FirmwareExportService firmwareExporterService, INetworkMonitor networkMonitor, RecentProjectsManager recentProjectsManager, FileService.Client.INodesApi nodesApi, AuthorizationService.Client.IUsersApi usersApi, ProjectFileSyncService projectFileSyncService, IStorageAdapter storageAdapter)
        {
            // EnableLoggingFromSettings has a private setter, and this is the only place it is
            // set.
            EnableLoggingFromSettings = true;
            Settings = Studio.Properties.Settings.Default;

            _userContext = userContext;
            _accountSettingsViewModel = accountSettingsViewModel;
            _fileBrowserViewModel = fileBrowserViewModel;
            _projectManager = projectManager;
            _communicator = communicator;
            _interfaceScanner = interfaceScanner;
            _dialogService = dialogService;
            _eventAggregator = eventAggregator;
            _cloudSettings = cloudSettings;
            _firmwareManager = firmwareManager;
            _firmwareExporterService = firmwareExporterService;
            _networkMonitor = networkMonitor;
            _recentProjectsManager = recentProjectsManager;
            // Errors from the async commands and from the fire-and-forget message handlers are
            // reported through this handler, which passes them on through the event aggregator.
            _errorhandler = new NotificationErrorHandler(eventAggregator);
            _nodesApi = nodesApi;
            _usersApi = usersApi;
            _projectFileSyncService = projectFileSyncService;
            _storageAdapter = storageAdapter;

            StartPageViewModel = startPageViewModel;
            // The Communicator property reads _communicator, which is assigned above; subscribing
            // before that assignment would dereference null. The handler only queues work onto the
            // dispatcher.
            Communicator.Communicator.ParameterGroupReceived += Communicator_MessageReceivedAndParsed;
            // When the communicator needs a connection it calls back OnConnectionRequired, which
            // opens the connect dialog without blocking the window.
            communicator.Communicator.SetConnectRequiredCallback(OnConnectionRequired);

            // ProjectChanged carries the begin and end of each open and close;
            // ProjectManager_ProjectChanged turns these into the info window, loading flag and
            // project view model updates.
            _projectManager.ProjectChanged += ProjectManager_ProjectChanged;
            _projectManager.ConcurrencyViolationDetected += ProjectManager_ConcurrencyViolationDetected;
        }

        /// <summary>
        /// Completes setup after construction. Each step depends on the ones before it, so the
        /// calls should stay in this order; projectUri may be null or empty, and then no project is
        /// opened.
        /// </summary>
        public async Task Init(string projectUri)
        {
            // The status row comes first: it keeps the notices of the firmware check and of opening
            // a startup project, and its view shows them when it is bound at the end of Init.
            InitStatusRow();

            // The firmware manager is initialized before any project opens, because building the
            // project view model in InitProjectViewModel reads its ActiveFirmwareBundle.
            await _firmwareManager.Initialize();
            CreateToolWindows(this);

            // The observers must exist before a startup project is opened, so that setting Project
            // triggers RegisterProjectEvents and UpdateProjectReferences for it; CreateToolWindows
            // runs first because those handlers use the tool windows.
            CreateObservers();

            await StartPageViewModel.Initialize();

            if (projectUri.IsNullOrEmpty() == false)
            {
                await OpenProject(projectUri);
            }

            // The project info and account info are created only after any startup project has
            // been opened.
            InitProjectInfo();
            InitAccountInfo();

            // The commands are assigned here; bindings that resolved before read them again at
            // the end of Init.
            InitCommands();

            RegisterSubscriptions();
            // The toolbox compatibility is evaluated once here for the case with no project;
            // SetProject evaluates it again whenever a project is loaded.
            RefreshComponentToolbox();

            // The window is bound before Init: its bindings read the commands, the status row and
            // the account info made here once more.
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Registered after InitCommands because every handler below runs one of the commands
        /// created there; a message arriving earlier would find them still null.
        /// </summary>
        private void RegisterSubscriptions()
        {
            RegisterMessage<ActivateSchemaDesigner>(UpdateActiveSchemaDesigner);
            RegisterMessage<UserContextChangedMessage>(UserContextChanged);
            RegisterMessage<OpenLocalProjectMessage>(HandleOpenLocalProjectMessage);
            RegisterMessage<OpenCloudProjectMessage>(HandleOpenCloudProjectMessage);
            RegisterMessage<CreateNewProjectMessage>(HandleCreateNewProjectMessage);
        }

        /// <summary>
        /// Message handlers return void, so the command's task is run through ExecuteSafeAsync,
        /// which reports any failure to the error handler instead of losing it.
        /// </summary>
        private void HandleCreateNewProjectMessage(CreateNewProjectMessage obj)
        {
            TaskUtilities.ExecuteSafeAsync(NewProjectCommand.ExecuteAsync(), _errorhandler);
        }

        /// <summary>
        /// A message with a node id opens that cloud project directly; one without an id falls back
        /// to the open dialog, where the user picks a cloud or local file.
        /// </summary>
        private void HandleOpenCloudProjectMessage(OpenCloudProjectMessage obj)
        {
            if (obj.NodeId.HasValue)
            {
                TaskUtilities.ExecuteSafeAsync(OpenProjectFromCloudCommand.ExecuteAsync(obj.NodeId), _errorhandler);
            }
            else
            {
                TaskUtilities.ExecuteSafeAsync(OpenProjectCommand.ExecuteAsync(), _errorhandler);
            }
        }

        /// <summary>
        /// An empty URI leads to the open dialog, the same fallback that OpenLocalProject applies
        /// itself.
        /// </summary>
        private void HandleOpenLocalProjectMessage(OpenLocalProjectMessage obj)
        {
            if (obj.ProjectUri.IsNullOrEmpty())
            {
                // Öppna all project
                TaskUtilities.ExecuteSafeAsync(OpenProjectCommand.ExecuteAsync(), _errorhandler);
            }
            else
            {
                // Öppna angivet projekt
                TaskUtilities.ExecuteSafeAsync(OpenLocalProjectCommand.ExecuteAsync(obj.ProjectUri), _errorhandler);
            }
        }

        public bool UserIsAuthorized => _userContext.IsAuthorized;

        /// <summary>
        /// Also true while a project is loading, because ProjectChanged sets Project to null on
        /// BeginOpen before the new one is ready.
        /// </summary>
        public bool HasOpenedProject => Project != null || ProjectIsLoading;

        /// <summary>
        /// Only cloud projects can be read-only; the check relies on the enum order of
        /// NodePermission, so any permission ranked at or below Read counts, while a local project
        /// is never read-only.
        /// </summary>
        public bool IsReadOnlyProject => HasOpenedProject && _projectManager.IsCloudProject && _projectManager.NodePermission <= NodePermission.Read;

        /// <summary>
        /// A new Alert is created on each read.
        /// </summary>
        public Alert ReadOnlyAlert => new Alert(AlertType.Information, CommonRes.ProjectIsReadOnlyAlert);

        public ICommand CutCommand { get; private set; }
        public ICommand CopyCommand { get; private set; }
        public ICommand PasteCommand { get; private set; }
        public ICommand SaveSnippetCommand { get; private set; }
        public ICommand InsertSnippetCommand { get; private set; }

        public static string EditMenuText => MainWindowRes.EditMenuText;
        public static string CutCommandText => MainWindowRes.CutCommandText;
        public static string CutCommandGestureText => "Ctrl+X";
        public static string CopyCommandText => MainWindowRes.CopyCommandText;
        public static string CopyCommandGestureText => "Ctrl+C";
        public static string PasteCommandText => MainWindowRes.PasteCommandText;
        public static string PasteCommandGestureText => "Ctrl+V";
        public static string SaveSnippetCommandText => MainWindowRes.SaveSnippetCommandText;
        public static string InsertSnippetCommandText => MainWindowRes.InsertSnippetCommandText;

        public string ExternalEnvironment => _cloudSettings.ExternalTargetEnvironment.ToString();

        public StartPageViewModel StartPageViewModel { get; set; }

        public IAsyncCommand OpenProjectCommand { get; private set; }
        public IAsyncCommand<string> OpenLocalProjectCommand { get; private set; }
        public IAsyncCommand ReloadProjectCommand { get; private set; }
        public IAsyncCommand CloseProjectCommand { get; private set; }
        public IAsyncCommand NewProjectCommand { get; private set; }
        public IAsyncCommand SaveProjectCommand { get; private set; }
        public IAsyncCommand SaveNewVersionToCloudCommand { get; private set; }
        public IAsyncCommand SaveProjectAsCommand { get; private set; }
        public IAsyncCommand<Guid?> OpenProjectFromCloudCommand { get; private set; }
        public IAsyncCommand ExitCommand { get; private set; }
        public ICommand PrintProjectCommand { get; private set; }
        public ICommand NewSchemaCommand { get; private set; }
        public ICommand ExportChannelInfoCommand { get; private set; }
        /// <summary>
        /// StatusRow is null until InitStatusRow runs, so this returns null before Init.
        /// </summary>
        public ICommand ClearErrorsCommand => StatusRow?.ClearNotificationsCommand;
        public ICommand EvveTraStudioSupportCommand { get; private set; }
        /// <summary>
        /// Same null case as ClearErrorsCommand: there is no collection before the status row
        /// exists.
        /// </summary>
        public ThreadSafeObservableCollection<NotificationInformationItemViewModel> Errors => StatusRow?.Notifications;


        public event Action<SchemaDesignerViewModel> RemoveSchemaRequested;
        public string Message { get; set; }
        public IPrincipal CurrentUserPrincipal => _userContext.Principal;
        public IUserContext UserContext => _userContext;
        /// <summary>
        /// The setter has no equality check, so every assignment raises a HasOpenedProject change,
        /// since that property reads this flag.
        /// </summary>
        bool ProjectIsLoading
        {
            get { return _projectIsLoading; }
            set
            {
                _projectIsLoading = value;
                RaisePropertyChanged(nameof(HasOpenedProject));
            }
        }

        /// <summary>
        /// Only asks to close; the UI teardown (TombstoneProject and the status refresh) happens in
        /// ProjectManager_ProjectChanged when the EndClose action arrives.
        /// </summary>
        private async Task CloseProject()
        {
            var isOkToClose = await CanCloseProject();
            if (!isOkToClose)
                return;

            _projectManager.CloseProject();
        }

        /// <summary>
        /// With no URI it delegates to SelectLocationAndOpenProject, which runs CanCloseProject
        /// itself, so the unsaved-changes check runs once on either path.
        /// </summary>
        private async Task OpenLocalProject(string projectUri = null)
        {
            if (string.IsNullOrEmpty(projectUri))
            {
                await SelectLocationAndOpenProject();
                return;
            }

            var isOkToClose = await CanCloseProject();
            if (!isOkToClose)
                return;

            await OpenProject(OpenProjectOptions.Create(projectUri));
        }

        /// <summary>
        /// Returns true when there are no unsaved changes, when the user saved, or when the user
        /// declined to save. Cancel, or a save that does not complete, returns false.
        /// </summary>
        private async Task<bool> CanCloseProject()
        {
            bool openedProjectHasBeenChanged = _projectManager.HasUnsavedChanges();

            if (openedProjectHasBeenChanged)
            {
                try
                {
                    // ShowDialog returns normally only for the positive button; any other answer
                    // arrives as DialogServiceNegativeResultException and skips the save below.
                    var dialogVm = StandardDialogViewModel.CreateAbortMessageBoxDialog(MainWindowRes.ProjectSaveNeededPrompt, CommonRes.Yes, CommonRes.No, CommonRes.Cancel, MainWindowRes.ProjectSaveNeededTitle);
                    _dialogService.ShowDialog(dialogVm, true);
                    // SaveProject catches its own exceptions, so a failed or cancelled save is
                    // detected only through _lastSaveSucceeded.
                    await SaveProject();
                    if (!_lastSaveSucceeded) return false;
                }
                catch (DialogServiceNegativeResultException e)
                {
                    // A null Result is treated as Cancel and keeps the project open; a non-null
                    // negative result, the No button, allows closing without saving.
                    if (e.Result == null) return false;
                    return true;
                }
                catch (Exception exception)
                {
                    // With isClosing set, TryResolveSaveError asks the user whether to close
                    // anyway and returns that answer: OK gives true, anything else gives false.
                    var resolvedSaveError = await TryResolveSaveError(exception, true);
                    return resolvedSaveError;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks for unsaved changes first; Init calls this overload for a startup project.
        /// </summary>
        private async Task OpenProject(string projectUri)
        {
            var isOkToClose = await CanCloseProject();
            if (!isOkToClose)
                return;

            await OpenProject(OpenProjectOptions.Create(projectUri));
        }

        /// <summary>
        /// Does not check for unsaved changes; callers do that first. Any failure is published as
        /// an error notification, and the info window is closed and the loading flag cleared, so
        /// the window does not stay in the loading state.
        /// </summary>
        private async Task OpenProject(OpenProjectOptions options)
        {
            try
            {
                await _projectManager.OpenProject(options);
            }
            catch (Exception ex)
            {
                _eventAggregator.Publish(new NotificationMessage()
                {
                    Message = ex.Message,
                    Exception = ex,
                    Severity = Severity.Error,
                    Title = CommonRes.OpenProjectGeneralError
                });
                OnInfoWindowRequested(null, true);
                ProjectIsLoading = false;
            }
        }

        private void InitProjectInfo()
        {
            _projectInfo = new ProjectInfoViewModel(_projectManager, _eventAggregator);
        }

        private void InitStatusRow()
        {
            _statusRow = new StatusRowViewModel(Communicator.Communicator, _eventAggregator, _dialogService);
        }

        private void InitAccountInfo()
        {
            _accountInfo = new AccountInfoViewModel(_networkMonitor, _userContext, _dialogService, _accountSettingsViewModel);
        }

        /// <summary>
        /// Commands are assigned here rather than lazily; the can-execute lambdas are re-queried
        /// when RefreshProjectStatus calls ReEvaluateCanExecute.
        /// </summary>
        private void InitCommands()
        {
            CutCommand = new RelayCommand(CutSelectedSchemaNodes);
            CopyCommand = new RelayCommand(CopySelectedSchemaNodes);
            PasteCommand = new RelayCommand(Paste);
            SaveSnippetCommand = new RelayCommand(SaveSnippet, CanSaveSnippet);
            InsertSnippetCommand = new RelayCommand(InsertSnippet, CanInsertSnippet);
            PrintProjectCommand = new RelayCommand(PrintProject, CanPrintProject);
            NewSchemaCommand = new RelayCommand(NewSchema, () => true);
            ExportChannelInfoCommand = new RelayCommand(ExportChannelInfo, () => Project != null);
            NewProjectCommand = new AsyncCommand(NewProject, () => true, _errorhandler);
            OpenProjectCommand = new AsyncCommand(SelectLocationAndOpenProject, () => true, _errorhandler);
            OpenProjectFromCloudCommand = new AsyncCommand<Guid?>(nodeId => OpenProjectFromCloud(nodeId), nodeId => true, _errorhandler);
            OpenLocalProjectCommand = new AsyncCommand<string>(OpenLocalProject, uri => true, _errorhandler);
            // Reloading reopens from the stored path or cloud node, so it is offered only for a
            // project that has been saved at least once.
            ReloadProjectCommand = new AsyncCommand(ReloadProject, () => _projectManager.CurrentProject != null && !_projectManager.CurrentProject.NeverSaved, _errorhandler);

            // A new cloud version needs a cloud project, write permission and an internet
            // connection; all four conditions must hold.
            SaveNewVersionToCloudCommand = new AsyncCommand(SaveCloudProjectVersion, () => Project != null && _projectManager.IsCloudProject && !IsReadOnlyProject && _networkMonitor.HasInternet, _errorhandler);

            SaveProjectAsCommand = new AsyncCommand(SaveProjectAs, () => Project != null, _errorhandler);
            // Save is disabled only for read-only cloud projects; IsReadOnlyProject already
            // implies a cloud project.
            SaveProjectCommand = new AsyncCommand(SaveProject, () => Project != null && (!_projectManager.IsCloudProject || !IsReadOnlyProject), _errorhandler);
            CloseProjectCommand = new AsyncCommand(CloseProject, () => Project != null, _errorhandler);
            ExitCommand = new AsyncCommand(ExitStudio, () => true, _errorhandler);

            // The support command is enabled only when the settings hold a non-empty support link.
            EvveTraStudioSupportCommand = new RelayCommand(EvveTraStudioSupport, () => !string.IsNullOrEmpty(Studio.Properties.Settings.Default.EvveTraSupportChannelLink));
        }

        /// <summary>
        /// Relies on ActiveSchemaDesigner being set; CanSaveSnippet checks this before the command
        /// can run.
        /// </summary>
        private void SaveSnippet()
        {
            Messenger.Send(new ShowSaveSnippetDialog() { SelectedItems = ActiveSchemaDesigner.SelectedItems });
        }
        /// <summary>
        /// Enabled only when a designer is active and has at least one selected item.
        /// </summary>
        private bool CanSaveSnippet()
        {
            return ActiveSchemaDesigner != null && ActiveSchemaDesigner.SelectedItems.Any();
        }
        private void InsertSnippet()
        {
            Messenger.Send(new InsertSnippet());
        }

        private bool CanInsertSnippet()
        {
            return Project != null;
        }

        /// <summary>
        /// Cut and copy act only on the active schema designer and do nothing when none is active.
        /// </summary>
        private void CutSelectedSchemaNodes()
        {
            if (ActiveSchemaDesigner == null)
                return;
            Command(new CutSelectedSchemaNodesToClipboardCommand { SchemaDesigner = ActiveSchemaDesigner });
        }

        private void CopySelectedSchemaNodes()
        {
            if (ActiveSchemaDesigner == null)
                return;
            Command(new CopySelectedSchemaNodesToClipboardCommand { SchemaDesigner = ActiveSchemaDesigner });
        }

        /// <summary>
        /// Paste is sent as a message rather than run directly, so whichever listener handles
        /// PasteSchemaItemsFromClipboardRequest decides where the items go.
        /// </summary>
        private void Paste()
        {
            Messenger.Send(new PasteSchemaItemsFromClipboardRequest());
        }

        private void Project_UnconnectedPortalSignalsFound(IEnumerable<Signal> signals, PortalNode portal)
        {
        }

        /// <summary>
        /// Raised by the project model's check; ValidateBeforeSave, SendConfiguration and
        /// SetUpProject all run that check, so the warning can appear on save, on send and on open.
        /// </summary>
        private void Project_ConnectionSplittersWithoutIncomingConnectionFound(ConnectionSplitterNode node)
        {
            Messenger.Send(new ShowMessageBox
            {
                Title = Model.Resources.GeneralRes.ConnectionSplitter,
                Text = MainWindowRes.UnconnectedConnectionSplittersFoundErrorText,
                Image = WpfMessageBoxImage.Warning,
                Button = WpfMessageBoxButton.OK,
                DefaultResult = WpfMessageBoxResult.OK
            });
        }

        /// <summary>
        /// Finds the channels of the unit whose Id equals the report's EvveTraSource and picks the
        /// entries whose animation is enabled for each report. Input and Both channels take
        /// in-channel entries for analogue or digital input reports; Output channels take
        /// out-channel entries only for digital output reports, and Both channels take them for any
        /// report. For example, a Both channel with a DigitalDcInputReport collects both in- and
        /// out-channel entries, and UpdateChannelEntryAnimation then drops those whose report type
        /// does not match.
        /// </summary>
        private void UpdateChannelEntriesAnimations(ChannelStatusPg channelStatus)
        {
            var allProjectChannels = Project.Units.Where(u => u.Id == channelStatus.EvveTraSource)
                .Select(x => x.GetPhysicalChannelsGroup())
                .SelectMany(u => u.Channels)
                .ToArray();

            var reports = channelStatus.Reports;
            foreach (var report in reports)
            {
                // SingleOrDefault throws if two channels of the unit share a number, and a report
                // for a channel number the project lacks is skipped.
                var channel = allProjectChannels.SingleOrDefault(c => c.Number == report.ChannelNr);
                if (channel != null)
                {
                    var relevantChannelEntriesWithAnimation = new List<EntryViewModel>();
                    if (channel.Direction == ChannelDirection.Both || channel.Direction == ChannelDirection.Input)
                    {
                        if (report is AnalogueDcInputReport || report is DigitalDcInputReport)
                        {
                            // Get all input signals
                            relevantChannelEntriesWithAnimation.AddRange(channel.InChannelNode.OutputEntries.Where(e => e.Signals.Single().Info.AnimationSettings.IsEnabled));
                        }
                    }
                    if (channel.Direction == ChannelDirection.Both || (channel.Direction == ChannelDirection.Output && report is DigitalDcOutputReport))
                    {
                        relevantChannelEntriesWithAnimation.AddRange(channel.OutChannelNode.OutputEntries.Where(e => e.Signals.Single().Info.AnimationSettings.IsEnabled));
                    }
                    foreach (var entry in relevantChannelEntriesWithAnimation)
                    {
                        UpdateChannelEntryAnimation(entry, report);
                    }
                }
            }
        }

        /// <summary>
        /// Skips entries whose configured report type does not match the report: analogue reports
        /// need Analog and both digital reports need Digital. The status data is read as a
        /// little-endian bit array, bit i being bit i%8 of byte i/8.
        /// </summary>
        private void UpdateChannelEntryAnimation(EntryViewModel entry, ChannelReport report)
        {
            var signalInfoVm = entry.Signals.Single().Info;
            if (report is AnalogueDcInputReport && signalInfoVm.AnimationSettings.ReportType != SignalStatusReportType.Analog)
            {
                return;
            }
            if ((report is DigitalDcInputReport || report is DigitalDcOutputReport) && signalInfoVm.AnimationSettings.ReportType != SignalStatusReportType.Digital)
            {
                return;
            }

            // do the actual work
            var startBitPos = signalInfoVm.AnimationSettings.StatusValueStartBit;
            // The early return checks only that the byte holding the start bit exists: start bit
            // 10 is in byte 1, so a one-byte StatusData returns here and leaves the entry's
            // current state unchanged.
            var startBytePos = startBitPos / 8;
            if (report.StatusData.Length <= startBytePos)
            {
                return;
            }

            bool isAnimationActivated;
            switch (signalInfoVm.DataType)
            {
                // A BitType signal reads one bit: StatusData {0x04} with start bit 2 gives true.
                case BitType _:
                    var bitArray = new System.Collections.BitArray(report.StatusData);
                    isAnimationActivated = bitArray[startBitPos];
                    break;
                default:
                    // The value's bits start at the start bit; it is active when they all lie within
                    // the status data and the value is not zero.
                    var nrBits = signalInfoVm.DataType.NrBits;
                    var valueBits = new System.Collections.BitArray(report.StatusData);
                    // The length check guards against reading past the array. With one byte, start
                    // bit 6 and 4 bits, 8 >= 10 fails and the entry becomes inactive; with start
                    // bit 4 and byte 0x20, bit 5 is set and the entry is active.
                    isAnimationActivated = report.StatusData.Length * 8 >= startBitPos + nrBits
                        && Enumerable.Range(startBitPos, nrBits).Any(i => valueBits[i]);
                    break;
            }

            entry.IsAnimationActive = isAnimationActivated;
        }

        /// <summary>
        /// The observer fires only on later changes to Project, so the current project, if any, is
        /// handled directly once here.
        /// </summary>
        private void CreateObservers()
        {
            _observer = new PropertyObserver<MainWindowViewModel>(this)
                .RegisterHandler(mwvm => mwvm.Project, delegate (MainWindowViewModel mwvm)
                {
                    RegisterProjectEvents(Project);
                    UpdateProjectReferences(Project);
                });
            RegisterProjectEvents(Project);

            CreateProjectFirmwareObserver(Project);
        }

        /// <summary>
        /// Replaces any previous observer and updates the toolbox immediately, so the toolbox shows
        /// the firmware of the new project without waiting for a change; a null project clears it.
        /// </summary>
        private void CreateProjectFirmwareObserver(ProjectViewModel project)
        {
            if (project != null)
            {
                _projectFirmwareObserver = new PropertyObserver<ProjectViewModel>(project)
                    .RegisterHandler(pvm => pvm.CurrentFirmware, delegate (ProjectViewModel pvm)
                    {
                        UpdateCurrentFirmware(project);
                    });
            }
            else
            {
                _projectFirmwareObserver = null;
            }
            UpdateCurrentFirmware(project);
        }

        /// <summary>
        /// Only the explorer, search and log windows receive the project; the property editor and
        /// toolbox are updated through selection and firmware instead.
        /// </summary>
        private void UpdateProjectReferences(ProjectViewModel reference)
        {
            ProjectExplorer.Project = reference;
            SearchResult.Project = reference;
            LogViewer.Project = reference;

            CreateProjectFirmwareObserver(reference);
        }

        /// <summary>
        /// Title, HasOpenedProject and IsReadOnlyProject are computed, so their change has to be
        /// raised by hand, and the command states are re-queried on the dispatcher to match.
        /// </summary>
        private void RefreshProjectStatus()
        {
            RaisePropertyChanged(() => Title);
            RaisePropertyChanged(() => HasOpenedProject);
            RaisePropertyChanged(() => IsReadOnlyProject);

            CommandHandling.ReEvaluateCanExecute(Dispatcher);
        }

        private void UpdateCurrentFirmware(ProjectViewModel project)
        {
            ComponentToolbox.Firmware = project?.CurrentFirmware;
        }

        /// <summary>
        /// Forwards the project's confirmation and error requests to this class's own events, which
        /// the window handles; a null project registers nothing.
        /// </summary>
        private void RegisterProjectEvents(ProjectViewModel project)
        {
            if (project != null)
            {
                project.MasterUnitAlreadySetErrorMessageDisplaying += Project_MasterUnitAlreadySetErrorMessageDisplaying;
                project.RemovePortalConfirmationRequested += Project_RemovePortalConfirmationRequested;
                project.RemoveSignalConfirmationRequested += Project_RemoveSignalConfirmationRequested;
                project.Project.UnconnectedPortalSignalsFound += Project_UnconnectedPortalSignalsFound;
                project.Project.ConnectionSplittersWithoutIncomingConnectionFound += Project_ConnectionSplittersWithoutIncomingConnectionFound;
                project.RemoveUnitConfirmationRequested += Project_RemoveUnitConfirmationRequested;
            }
        }

        /// <summary>
        /// Besides the add, delete and channel direction events, each designer gets a selection
        /// observer, so selecting in a schema updates the property editor like the tool windows do.
        /// </summary>
        private void RegisterSchemaDesignerEvents(SchemaDesignerViewModel schemaDesigner)
        {
            if (schemaDesigner != null)
            {
                schemaDesigner.AddSchemaEvent += SchemaDesigner_AddSchemaEvent;
                schemaDesigner.DeleteSchemaEvent += SchemaDesigner_DeleteSchemaEvent;
                schemaDesigner.InvalidChannelDirectionChangeOccurred += SchemaDesigner_InvalidChannelDirectionChangeOccurred;

                var observer = new PropertyObserver<SelectorToolWindowViewModel>(schemaDesigner)
                    .RegisterHandler(t => t.SelectedItem, SetGlobalSelection);
                _selectionObservers.Add(observer);
            }
        }

        /// <summary>
        /// Moves the schema to the last sort index before ResortSchemas, then deletes its items,
        /// removes and tombstones the schema and drops the designer. The default flag is read
        /// before Schema is set to null, which it could not be afterwards.
        /// </summary>
        public void RemoveDesigner(SchemaDesignerViewModel designerToRemove)
        {
            designerToRemove.Schema.Model.SortIndex = Project.Schemas.Count() - 1;
            Project.ResortSchemas(designerToRemove.Schema, true);
            bool isDefaultSchema = (designerToRemove.Schema.Model.Id == Schema.WellKnownId.Default);
            Command(new DeleteSchemaItemsCommand() { SchemaDesigner = designerToRemove });
            Project.Schemas.Remove(designerToRemove.Schema);
            designerToRemove.Schema.Tombstone();
            designerToRemove.Schema = null;
            RemoveSchemaDesigner(designerToRemove);

            // Recreating a schema when none is left keeps at least one designer, which the default
            // handover below relies on.
            if (Project.Schemas.Count == 0)
                NewSchema();

            if (isDefaultSchema)
            {
                // When the default schema was removed, the remaining designer with the lowest
                // SortOrder takes over the well-known default id, both on the designer and on its
                // model.
                var newDefaultSchemaDesigner = Project.SchemaDesigners.OrderBy(d => d.Schema.SortOrder).FirstOrDefault();
                newDefaultSchemaDesigner.SchemaId = Schema.WellKnownId.Default;
                newDefaultSchemaDesigner.Schema.Model.Id = Schema.WellKnownId.Default;
            }
        }

        private void RemoveSchemaDesigner(SchemaDesignerViewModel designer)
        {
            Project.SchemaDesigners.Remove(designer);
            DocumentWindows.Remove(designer);
        }

        /// <summary>
        /// Raising this event removes nothing itself; a schema is removed only when RemoveDesigner
        /// is called.
        /// </summary>
        public void OnRemoveSchemaRequested(SchemaDesignerViewModel designer)
        {
            RemoveSchemaRequested?.Invoke(designer);
        }

        private void SchemaDesigner_DeleteSchemaEvent(SchemaDesignerViewModel designerToRemove)
        {
            OnRemoveSchemaRequested(designerToRemove);
        }

        private void SchemaDesigner_AddSchemaEvent()
        {
            NewSchema();
        }

        public void Project_RemoveUnitConfirmationRequested(UnitViewModel unit, ProjectViewModel project)
        {
            OnRemoveUnitConfirmationRequested(unit, project);
        }

        /// <summary>
        /// Creates the anchorable tool windows, with Project possibly null at startup; the
        /// explorer, search and log windows get the project later through UpdateProjectReferences.
        /// Only tool windows that are SelectorToolWindowViewModel get a selection observer.
        /// </summary>
        private void CreateToolWindows(MainWindowViewModel mainWindowViewModel)
        {
            _selectionObservers = new List<PropertyObserver<SelectorToolWindowViewModel>>();
            AnchorableToolWindows = new ObservableCollection<ToolWindowViewModel>();
            DocumentWindows = new ObservableCollection<ToolWindowViewModel>();

            ProjectExplorer = new ProjectExplorerViewModel(Project, _firmwareManager, _firmwareExporterService, _projectManager);
            ProjectExplorer.Init();
            AnchorableToolWindows.Add(ProjectExplorer);

            PropertyEditor = new PropertyEditorViewModel();
            AnchorableToolWindows.Add(PropertyEditor);

            ComponentToolbox = new ComponentToolboxViewModel();
            AnchorableToolWindows.Add(ComponentToolbox);

            Statistics = new StatisticsViewModel(mainWindowViewModel);
            AnchorableToolWindows.Add(Statistics);

            LogViewer = new LogViewerViewModel(Communicator, Project);
            AnchorableToolWindows.Add(LogViewer);

            SearchResult = new SearchResultViewModel(Project);
            AnchorableToolWindows.Add(SearchResult);
            _languages = new ObservableCollection<Language>
            {
                new Language{Name = MainWindowRes.MenuItemSwedishText, Tag = "sv-SE"},
                new Language{Name = MainWindowRes.MenuItemEnglishText, Tag = "en-GB"}
            };

            foreach (var toolWindow in AnchorableToolWindows.OfType<SelectorToolWindowViewModel>())
            {
                var observer = new PropertyObserver<SelectorToolWindowViewModel>(toolWindow)
                    .RegisterHandler(t => t.SelectedItem, SetGlobalSelection);
                _selectionObservers.Add(observer);
            }
        }

        /// <summary>
        /// Used for a newly created schema; the overload taking an id is used when loading existing
        /// schemas.
        /// </summary>
        private SchemaDesignerViewModel CreateSchemaDesigner(SchemaViewModel schemaVm)
        {
            return new SchemaDesignerViewModel(Project, schemaVm);
        }
        private SchemaDesignerViewModel CreateSchemaDesigner(int schemaId)
        {
            return new SchemaDesignerViewModel(Project, schemaId);
        }

        /// <summary>
        /// Each added designer becomes the active one, so after RefreshSchemaDesigners the last
        /// designer in Project.SchemaDesigners is active.
        /// </summary>
        private void AddSchemaDesigner(SchemaDesignerViewModel schemaDesigner)
        {
            DocumentWindows.Add(schemaDesigner);
            RegisterSchemaDesignerEvents(schemaDesigner);
            ActiveSchemaDesigner = schemaDesigner;
        }

        /// <summary>
        /// Whichever tool window or designer changed its selection last decides what the property
        /// editor shows.
        /// </summary>
        public void SetGlobalSelection(SelectorToolWindowViewModel tool)
        {
            PropertyEditor.SelectedObject = tool.SelectedItem;
        }

        public void ExportChannelInfo()
        {
            var name = System.IO.Path.GetFileName(Project.Name);
            // The ".ebp" ending is cut: "plant.ebp" becomes "plant".
            var withoutExtension = name.EndsWith(".ebp") ? name.Substring(0, name.LastIndexOf(".ebp")) : name;
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = ".json",
                Filter = "JSON File (.json)|*.json",
                InitialDirectory = Settings.StandardPathSaveLoad,
                FileName = withoutExtension
            };

            // ShowDialog returns a nullable bool; only true, a confirmed file name, leads to the
            // export.
            bool? result = saveFileDialog.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                Command(new ExportChannelInfoCommand { Path = saveFileDialog.FileName, ProjectVm = Project });
            }
        }

        public event Action<string, string> InformUserOfProjectFirmwareUpgradeRequested;
        public void OnInformUserOfProjectFirmwareUpgradeRequested(string oldVersion, string newVersion)
        {
            InformUserOfProjectFirmwareUpgradeRequested?.Invoke(oldVersion, newVersion);
        }

        /// <summary>
        /// Does nothing without a project; the new schema's designer is added to the project and
        /// the document windows and becomes active.
        /// </summary>
        public void NewSchema()
        {
            if (Project == null)
                return;

            var model = Project.CreateSchema();
            var designer = CreateSchemaDesigner(model);
            Project.SchemaDesigners.Add(designer);

            AddSchemaDesigner(designer);
        }

        /// <summary>
        /// The loading flag is cleared in finally even when CreateNewProject throws; the exception
        /// still reaches the command's error handler.
        /// </summary>
        private async Task NewProject()
        {
            var isOkToClose = await CanCloseProject();
            if (!isOkToClose)
                return;

            try
            {
                _projectManager.CreateNewProject();
            }
            finally
            {
                ProjectIsLoading = false;
            }
        }

        /// <summary>
        /// A never-saved project, or a cloud project without write permission, goes through Save
        /// As; any other is saved in place behind an info window. A cancelled location dialog
        /// leaves _lastSaveSucceeded false without any error.
        /// </summary>
        private async Task SaveProject()
        {
            var savingInfoWindow = new InfoWindowViewModel(string.Format(CommonRes.SavingProject));
            _lastSaveSucceeded = false;
            try
            {
                // Validation runs inside the try, so an exception from it counts as a failed save
                // and goes through TryResolveSaveError.
                ValidateBeforeSave();

                if (Project.NeverSaved || (_projectManager.IsCloudProject && _projectManager.NodePermission <= NodePermission.Read))
                {
                    await SelectLocationAndSaveAs();
                }
                else
                {
                    OnInfoWindowRequested(savingInfoWindow, false);
                    await _projectManager.SaveProject();
                }
                _lastSaveSucceeded = true;
            }
            catch (DialogServiceNegativeResultException)
            {
                // Do nothing, the user backed off from selecting a save folder.
            }
            catch (Exception e)
            {
                // The info window is closed before error handling so any dialog opened by
                // TryResolveSaveError is not behind it; finally closes it again, covering the
                // other paths.
                OnInfoWindowRequested(savingInfoWindow, true);
                await TryResolveSaveError(e);
            }
            finally
            {
                OnInfoWindowRequested(savingInfoWindow, true);
            }
        }

        /// <summary>
        /// Unlike SaveProject, validation runs outside the try, so its exceptions go to the
        /// command's error handler. The return in the cancel branch still runs finally, so the
        /// title and commands are refreshed on every path.
        /// </summary>
        private async Task SaveProjectAs()
        {
            ValidateBeforeSave();

            try
            {
                await SelectLocationAndSaveAs();
            }
            catch (DialogServiceNegativeResultException)
            {
                // Do nothing, the user backed off from selecting a save folder.
                return;
            }
            catch (Exception e)
            {
                await TryResolveSaveError(e);
            }
            finally
            {
                RefreshProjectStatus();
            }
        }

        /// <summary>
        /// The description dialog comes first; cancelling it returns before anything is saved, and
        /// the text the user entered becomes the version description.
        /// </summary>
        private async Task SaveCloudProjectVersion()
        {
            ValidateBeforeSave();

            var enterVersionDescDialogVm = StandardInputDialogViewModel.CreateMultiLineInputDialog(MainWindowRes.LabelEnterVersionDescription, CommonRes.OK, CommonRes.Cancel, MainWindowRes.LabelSaveNewVersion);
            var savingInfoWindow = new InfoWindowViewModel(string.Format(CommonRes.SavingProject));

            try
            {
                _dialogService.ShowDialog(enterVersionDescDialogVm, true);
                OnInfoWindowRequested(savingInfoWindow, false);
                await _projectManager.SaveProjectVersion(enterVersionDescDialogVm.UserInput);
            }
            catch (DialogServiceNegativeResultException)
            {
                // Do nothing, the user backed off from entering a description
                return;
            }
            catch (Exception e)
            {
                await TryResolveSaveError(e);
            }
            finally
            {
                OnInfoWindowRequested(savingInfoWindow, true);
            }
        }

        /// <summary>
        /// The current project content is read before the dialog opens and passed in as
        /// ContentToSave. After the dialog, a local path is used when one was chosen; otherwise the
        /// chosen cloud node is used.
        /// </summary>
        private async Task SelectLocationAndSaveAs()
        {
            var savingInfoWindow = new InfoWindowViewModel(string.Format(CommonRes.SavingProject));
            try
            {
                var currentProjectData = _projectManager.GetCurrentProjectContentBytes();

                var settings = new FileBrowserSettings
                {
                    Type = FileBrowserType.SaveFile,
                    ContentToSave = currentProjectData,
                    Extensions = new List<string> { "ebp" },
                    InitialNodeName = _projectManager.CurrentNode != null ? _projectManager.CurrentNode.Name : _projectManager.CurrentProject.Name,
                    InitialNodeExtension = "ebp",
                    InitialNodeId = _projectManager.CurrentNode?.Id
                };

                var dialogVm = new SelectFileDialogViewModel(_fileBrowserViewModel, settings, _projectManager);
                var result = _dialogService.ShowDialog(dialogVm, true);
                var selection = dialogVm.SelectFileDialogResult;

                OnInfoWindowRequested(savingInfoWindow, false);
                if (!string.IsNullOrEmpty(selection.SelectedLocalFilePath))
                {
                    _projectManager.RefreshProject(selection.SelectedLocalFilePath);
                }
                else
                {
                    await _projectManager.RefreshProject(selection.SelectedNode);
                }
            }
            catch (DialogServiceNegativeResultException)
            {
                // Both catches rethrow unchanged; callers tell a cancelled dialog apart from a
                // failed save, and finally closes the info window in both cases.
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                OnInfoWindowRequested(savingInfoWindow, true);
            }
        }

        /// <summary>
        /// The storage path, node id and cloud flag are captured before reopening, because opening
        /// replaces the project manager's current state.
        /// </summary>
        private async Task ReloadProject()
        {
            var isOkToClose = await CanCloseProject();
            if (!isOkToClose)
                return;

            // Keep project settings so that project can be restored.
            var storagePath = _projectManager.StoragePath;
            var nodeId = _projectManager.CurrentNode?.Id;
            var isCloudProject = _projectManager.IsCloudProject;

            if (isCloudProject)
            {
                // For a cloud project the node id is taken as present; it is reopened with no
                // concurrency resolution.
                await OpenProject(OpenProjectOptions.Create(nodeId.Value, ConcurrencyResolution.None));
            }
            else
            {
                await OpenProject(OpenProjectOptions.Create(storagePath));
            }

            return;
        }

        /// <summary>
        /// A cloud node wins over a local path when the dialog returned both; if it returned
        /// neither, nothing is opened.
        /// </summary>
        private async Task SelectLocationAndOpenProject()
        {
            var isOkToClose = await CanCloseProject();
            if (!isOkToClose)
                return;
            Guid? nodeId;
            string localPath;

            try
            {
                var dialogVm = new SelectFileDialogViewModel(_fileBrowserViewModel,
                    new FileBrowserSettings { Extensions = new List<string> { "ebp" }, Type = FileBrowserType.OpenFile }, _projectManager);
                _dialogService.ShowDialog(dialogVm, true);
                var selection = dialogVm.SelectFileDialogResult;
                nodeId = selection.SelectedNode?.Id;
                localPath = selection.SelectedLocalFilePath;
            }
            catch (DialogServiceNegativeResultException)
            {
                return;
            }


            if (nodeId.HasValue)
            {
                await OpenProject(OpenProjectOptions.Create(nodeId.Value, ConcurrencyResolution.None));
            }
            else if (!string.IsNullOrEmpty(localPath))
            {
                await OpenProject(OpenProjectOptions.Create(localPath));
            }
        }

        /// <summary>
        /// Without a node id it falls back to the open dialog, which runs its own unsaved-changes
        /// check.
        /// </summary>
        private async Task OpenProjectFromCloud(Guid? nodeId = null)
        {
            if (nodeId == null)
            {
                await SelectLocationAndOpenProject();
                return;
            }

            var isOkToClose = await CanCloseProject();
            if (!isOkToClose)
                return;

            await OpenProject(OpenProjectOptions.Create(nodeId.Value, ConcurrencyResolution.None));
        }

        /// <summary>
        /// Checks that find problems report them through messages or message boxes.
        /// CheckForIncompatibleComponents catches its own exception, so incompatible components do
        /// not stop the save.
        /// </summary>
        private void ValidateBeforeSave()
        {
            CheckForChangedInvisibleComponentProperties();

            CheckForIncompatibleComponents();
            CheckForUnconnectedPortalSignals();
            CheckForConnectionSplittersWithoutIncomingConnection();
        }

        /// <summary>
        /// Clears search results, selections and document windows before Project is set to null;
        /// the Project setter then tombstones the old project view model. The default stroke colour
        /// setting is reset to black as well.
        /// </summary>
        private void TombstoneProject()
        {
            Studio.Properties.Settings.Default.DefaultStrokeColor = "#000000";

            SearchResult?.SearchResults.Clear();
            SearchResult?.SearchResults.Tombstone();

            PropertyEditor.SelectedObject = null;
            ProjectExplorer.SelectedItem = null;
            ProjectExplorer.TreeSource.Clear();

            DocumentWindows.Clear();
            Project = null;

            ForceGarbageCollection();
        }

        /// <summary>
        /// Each call creates its own timer, which stops itself on its first tick, so the full
        /// forced collection runs once on the dispatcher thread about two seconds after the call
        /// and not during it.
        /// </summary>
        private void ForceGarbageCollection()
        {
            // Make a timer on the dispatcher to kick in 2 seconds from now
            var dt = new DispatcherTimer();
            dt.Interval = new TimeSpan(0, 0, 0, 2);

            // List to the tick event
            dt.Tick += new EventHandler(delegate (object s, EventArgs e)
            {
                // Stop the timer
                DispatcherTimer dt2 = (DispatcherTimer)s;
                dt2.Stop();

                // Do a force GC
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            });

            // And get it started
            dt.Start();
        }

        /// <summary>
        /// Publishes the failure first so the project info can show it. When closing, it returns
        /// the user's choice from HandleSaveOnCloseError. Otherwise permission, authorization and
        /// deleted-node errors become warning notifications, other errors go to the error handler,
        /// and the result is true.
        /// </summary>
        private async Task<bool> TryResolveSaveError(Exception ex, bool isClosing = false)
        {
            // The project info shows that the last save failed.
            _eventAggregator.Publish(new ProjectSaveFailedMessage());

            if (isClosing)
            {
                // We cant save before closing, let user decide
                // whether they accept losing changes or not.
                return HandleSaveOnCloseError(ex);
            }

            if (ex is InsufficientNodePermissionException || ex is UnAuthorizedHttpResponseException || ex is NodeIsDeletedException)
            {
                _eventAggregator.Publish(new NotificationMessage() { Severity = Severity.Warning, Message = ex.Message, Title = CommonRes.SaveFailed });
            }
            else
            {
                await _errorhandler.HandleError(ex);
            }

            return true;
        }

        /// <summary>
        /// Invoke runs the conflict dialog on the dispatcher thread and returns to the caller only
        /// after the delegate has finished.
        /// </summary>
        private void ResolveConcurrencyViolationAction(Guid nodeId)
        {
            Dispatcher.Invoke(() =>
            {
                var recentProject = _recentProjectsManager.GetRecentProject(nodeId);
                _dialogService.ShowDialog(new ConcurrencyConflictResolverDialogViewModel(recentProject, _nodesApi, _usersApi, _projectManager, _networkMonitor, _projectFileSyncService, _fileBrowserViewModel, _dialogService, _storageAdapter, _recentProjectsManager));
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// OK returns true and lets the close go ahead without saving; Cancel or a null dialog
        /// result returns false and keeps the project open.
        /// </summary>
        private bool HandleSaveOnCloseError(Exception ex)
        {
            var closeDialogVm = StandardDialogViewModel.CreateMessageBoxDialog(string.Format(CommonRes.SaveErrorOnClose, ex.Message), CommonRes.OK, CommonRes.Cancel, CommonRes.SaveFailed);
            return _dialogService.ShowDialog(closeDialogVm, true).GetValueOrDefault();
        }

        /// <summary>
        /// The upgrade notice and the model checks run before SetProject; matching units reads the
        /// Project property, so it must come after SetProject has set it. finally closes the info
        /// window and refreshes status even if setup throws.
        /// </summary>
        private void SetUpProject(Project project)
        {
            var infoWindowVm = new InfoWindowViewModel(string.Format(CommonRes.SetupProject, project.Name));
            try
            {
                OnInfoWindowRequested(infoWindowVm, false);
                InformOfUpgradedProjectIfNeeded(project);
                project.CheckForUnconnectedPortalSignals();
                project.CheckForConnectionSplittersWithoutIncomingConnection();
                SetProject(project);

                var matchResult = MatchProjectUnitsToStandardUnits();
                ShowReplacedUnitModelsInfoIfNeeded(matchResult);

                ProjectExplorer.SelectedItem = ProjectExplorer;

                ForceGarbageCollection();
            }
            finally
            {
                OnInfoWindowRequested(infoWindowVm, true);
                RefreshProjectStatus();
            }
        }

        private void ShowReplacedUnitModelsInfoIfNeeded(MatchProjectUnitsToStandardUnitsCommandResult matchResult)
        {
            if (!matchResult.ReplacedUnitModels.Any())
                return;

            // Each replaced unit contributes a block with its name and ID, the old model name and
            // the new one; the blocks are joined with newlines under the details text.
            this.SendMessage(new ShowMessageBox()
            {
                Title = MainWindowRes.ReplacedUnitsModelsAlert_Title,
                Text = $"{MainWindowRes.ReplacedUnitModelsAlert_InformationDetails}:\n\n" +
                       string.Join("\n", matchResult.ReplacedUnitModels.Select(x => $"{CommonRes.Unit}: {x.UnitName} (ID: {x.UnitId})\n" +
                                           $"{MainWindowRes.ReplacedUnitModelsAlert_OldModelNameLabel}: {x.OldModelName}\n" +
                                           $"{MainWindowRes.ReplacedUnitModelsAlert_NewModelNameLabel}: {x.NewModelName}\n").ToArray()),
                Image = WpfMessageBoxImage.Information,
                Button = WpfMessageBoxButton.OK,
                DefaultResult = WpfMessageBoxResult.OK,
            });
        }

        private MatchProjectUnitsToStandardUnitsCommandResult MatchProjectUnitsToStandardUnits()
        {
            return this.Command<MatchProjectUnitsToStandardUnitsCommandResult>(new MatchProjectUnitsToStandardUnitsCommand()
            {
                Request = new MatchProjectUnitsToStandardUnitsRequest()
                {
                    Project = Project
                }
            });
        }

        /// <summary>
        /// The current firmware version is converted to a string and parsed leniently with
        /// SemVersionStyles.Any, then compared by sort order; an original 1.2.0 against a current
        /// 1.3.0 compares below zero and publishes an info notice.
        /// </summary>
        private void InformOfUpgradedProjectIfNeeded(Project project)
        {
            var currentFirmwareVersion = project.CurrentFirmwareVersion;
            if (currentFirmwareVersion != null && project.OriginalFirmwareVersion.CompareSortOrderTo(SemVersion.Parse(project.CurrentFirmwareVersion.ToString(), SemVersionStyles.Any)) < 0)
            {
                var message = string.Format(MainWindowRes.ProjectFirmwareUpgradedText, project.OriginalFirmwareVersion, project.CurrentFirmwareVersion);
                _eventAggregator.Publish(new NotificationMessage() { Severity = Severity.Info, Message = message });
            }
        }

        /// <summary>
        /// The bool asks the window to close the info window; a null view model together with true
        /// closes whatever is shown.
        /// </summary>
        public event Action<InfoWindowViewModel, bool> InfoWindowRequested;

        public void OnInfoWindowRequested(InfoWindowViewModel infoWindowVm, bool closeWindow)
        {
            InfoWindowRequested?.Invoke(infoWindowVm, closeWindow);
        }

        public event Action<string, string, WpfMessageBoxImage> MessageBoxRequested;
        /// <summary>
        /// The message is also used as the title.
        /// </summary>
        public void OnMessageBoxRequested(string message, WpfMessageBoxImage icon)
        {
            OnMessageBoxRequested(message, message, icon);
        }

        public void OnMessageBoxRequested(string message, string title, WpfMessageBoxImage icon)
        {
            MessageBoxRequested?.Invoke(message, title, icon);
        }

        /// <summary>
        /// Clears the property editor selection before the project is replaced, so it does not keep
        /// objects of the old project. Setting Project inside InitProjectViewModel fires the
        /// observer, and the checks and designer refresh then run against the new project.
        /// </summary>
        public void SetProject(Model.Project project)
        {
            ClearPropertyEditorSelection();

            InitProjectViewModel(project);

            CheckForIncompatibleComponents();
            CheckForComponentsMissingRequiredMasterUnit();
            RefreshComponentToolbox();
            RefreshSchemaDesigners();
        }

        private void InitProjectViewModel(Project project)
        {
            // The project view model is given the firmware of the active bundle in the firmware
            // manager.
            var projectFirmwareVm = new FirmwareViewModel(_firmwareManager.ActiveFirmwareBundle.Firmware);
            var schemaDesigners = InitSchemaDesignerViewModels(project);
            Project = new ProjectViewModel(schemaDesigners, project, projectFirmwareVm, _userContext);
        }

        private void RefreshSchemaDesigners()
        {

            // Clears the document windows and adds the project's designers again, which also
            // registers their events and makes the last one active.
            DocumentWindows.Clear();

            foreach (var schemaDesigner in Project.SchemaDesigners)
            {
                AddSchemaDesigner(schemaDesigner);
            }

            // A change notification with this name is raised so that listeners can react once the
            // designers have been loaded.
            RaisePropertyChanged("SchemaDesignersCreated");
        }

        private List<SchemaDesignerViewModel> InitSchemaDesignerViewModels(Project project)
        {
            var schemaDesigners = new List<SchemaDesignerViewModel>();

            // Designers are created in SortIndex order, so the document windows follow the stored
            // schema order.
            foreach (var schema in project.Schemas.OrderBy(s => s.SortIndex))
            {
                var schemaDesigner = CreateSchemaDesigner(schema.Id);
                schemaDesigners.Add(schemaDesigner);
            }
            return schemaDesigners;
        }

        private void RefreshComponentToolbox()
        {
            ComponentToolbox.EvaluateMasterCompatibility();
        }

        private void CheckForComponentsMissingRequiredMasterUnit()
        {
            // The check runs on the whole project with an empty component list; only an invalid
            // result is passed on as a message.
            var commandResult = Command<CheckForComponentsMissingRequiredMasterUnitResult>(new CheckForComponentsMissingRequiredMasterUnitCommandHandler(new CheckForComponentsMissingRequiredMasterUnitCommand(Project, new ComponentNodeViewModel[0])));

            if (!commandResult.IsValid)
            {
                Messenger.Send(new ComponentsAreMissingRequiredMasterUnitMessage(commandResult));
            }
        }

        private void ClearPropertyEditorSelection()
        {
            if (PropertyEditor != null)
                PropertyEditor.SelectedObject = null;
        }

        private void CheckForChangedInvisibleComponentProperties()
        {
            var result = this.Command<ValidateProjectComponentsCommand.ValidationResult>(new ValidateProjectComponentsCommand() { Project = Project });
            if (result.ChangedInvisibleProperties.Any())
            {
                // Changed properties are sent out for confirmation before reset; nothing is reset
                // here.
                Messenger.Send(new ResetInvalidPropertyValuesConfirmDialogRequest { Properties = result.ChangedInvisibleProperties });
            }
        }

        private void CheckForIncompatibleComponents()
        {
            try
            {
                // Collects the component nodes of all schemas of the model.
                var components = Project.Project.Schemas.SelectMany(s => s.SchemaItems.OfType<ComponentNode>()).ToArray();
                Command(new CheckForIncompatibleComponentsCommandHandler(new CheckForIncompatibleComponentsCommand(components, Project)));
            }
            catch (ContainsIncompatibleComponentException e)
            {
                Messenger.Send(new ShowMessageBox
                {
                    Title = Studio.Model.Resources.GeneralRes.IncompatibleComponentsBoxTitle,
                    Text = e.Message,
                    Image = WpfMessageBoxImage.Warning,
                    Button = WpfMessageBoxButton.OK,
                    DefaultResult = WpfMessageBoxResult.OK
                });
            }
        }

        public void PrintProject()
        {
            var printWindowViewModel = new PrintWindowViewModel(Project);
            OnPrintRequested(printWindowViewModel);
        }

        private void OnPrintRequested(PrintWindowViewModel model)
        {
            PrintWindowRequest?.Invoke(model);
        }

        public event Action<PrintWindowViewModel> PrintWindowRequest;

        /// <summary>
        /// Printing is disabled for an Unknown media size; when SchemaSize is null, the
        /// null-conditional gives null, which differs from Unknown, so printing stays enabled.
        /// </summary>
        private bool CanPrintProject()
        {
            return Project != null && Project.SchemaSize?.MediaSize != SchemaSize.PageMediaSizes.Unknown;
        }

        /// <summary>
        /// The update is queued at Background priority, so IsViewingSystemStatus and Project are
        /// checked when it runs, not when the message arrived; only ChannelStatusPg messages change
        /// anything.
        /// </summary>
        private void Communicator_MessageReceivedAndParsed(IParameterGroup pg, SourceInfo sourceInfo)
        {
            Dispatcher.BeginInvoke(
                new Action<IParameterGroup>(msg =>
                {
                    if (IsViewingSystemStatus && Project != null)
                    {
                        if (msg is ChannelStatusPg csp)
                        {
                            UpdateChannelEntriesAnimations(csp);
                        }
                    }
                }), DispatcherPriority.Background, pg);
        }

        private void Project_RemoveSignalConfirmationRequested(SignalInfoViewModel signal, PortalInfoViewModel portal, ProjectViewModel project)
        {
            OnRemoveSignalConfirmationRequested(signal, portal, project);
        }

        private void Project_RemovePortalConfirmationRequested(PortalInfoViewModel portal, ProjectViewModel project)
        {
            OnRemovePortalConfirmationRequested(portal, project);
        }

        /// <summary>
        /// Turns the project manager's actions into UI state. BeginOpen sets the loading flag
        /// before clearing Project, so HasOpenedProject stays true throughout. A failed EndOpen
        /// only closes the info window and clears the flag. BeginClose reads Project.Name, so it
        /// expects a project to be set. Any other action refreshes status and closes the info
        /// window.
        /// </summary>
        private void ProjectManager_ProjectChanged(object sender, ProjectChangedEventArgs e)
        {
            if (e.Action == ProjectChangedAction.BeginOpen)
            {
                ProjectIsLoading = true;
                var openingInfoWindow = new InfoWindowViewModel(CommonRes.OpeningProject);

                Project = null;
                OnInfoWindowRequested(openingInfoWindow, false);
                return;
            }

            if (e.Action == ProjectChangedAction.EndOpen)
            {
                if (e.HasErrors)
                {
                    OnInfoWindowRequested(null, true);
                    ProjectIsLoading = false;
                    return;
                }

                SetUpProject(e.Project);
                RefreshProjectStatus();

                OnInfoWindowRequested(null, true);
                ProjectIsLoading = false;
                return;
            }

            if (e.Action == ProjectChangedAction.BeginClose)
            {
                var closingInfoWindow = new InfoWindowViewModel(string.Format(CommonRes.ClosingProject, Project.Name));
                OnInfoWindowRequested(closingInfoWindow, false);
                return;
            }

            if (e.Action == ProjectChangedAction.EndClose)
            {
                TombstoneProject();
                OnInfoWindowRequested(null, true);
                RefreshProjectStatus();
                return;
            }

            RefreshProjectStatus();
            OnInfoWindowRequested(null, true);
        }

        private void ProjectManager_ConcurrencyViolationDetected(Guid nodeId)
        {
            ResolveConcurrencyViolationAction(nodeId);
        }

        private void Project_MasterUnitAlreadySetErrorMessageDisplaying(UnitViewModel currentMasterUnit)
        {
            OnMasterUnitAlreadySetErrorMessageDisplaying(currentMasterUnit);
        }

        private void SchemaDesigner_InvalidChannelDirectionChangeOccurred(HardwareTypeSupportViewModel removedHardwareSupport, ChannelViewModel channel, ChannelDirection nodeDirection, ChannelDirection newChannelDirection)
        {
            OnInvalidChannelDirectionChangeOccurred(removedHardwareSupport, channel, nodeDirection, newChannelDirection);
        }

        /// <summary>
        /// This and the other lazily built commands are created on first read and then cached in
        /// their fields.
        /// </summary>
        public ICommand ResetToolWindowLayoutCommand => _resetToolWindowLayoutCommand ?? (_resetToolWindowLayoutCommand = new RelayCommand(() => { ResetToolWindowLayoutRequested?.Invoke(); }));
        public event Action ResetToolWindowLayoutRequested;

        public event Action SaveSettingsRequested;
        /// <summary>
        /// Sending a configuration needs an open project with a master unit.
        /// </summary>
        public ICommand SendConfigurationCommand => _sendConfigurationCommand ?? (_sendConfigurationCommand = new RelayCommand(SendConfiguration, () => Project != null && Project.HasMasterUnit));

        public ICommand ActivateSearchResultWindowCommand => _activateSearchResultWindowCommand ?? (_activateSearchResultWindowCommand = new RelayCommand(() => OnActivateToolWindowRequested(SearchResult)));
        public ICommand ActivateStatisticsWindowCommand => _activateStatisticsWindowCommand ?? (_activateStatisticsWindowCommand = new RelayCommand(() => OnActivateToolWindowRequested(Statistics)));
        public ICommand ActivatePropertyEditorWindowCommand => _activatePropertyEditorWindowCommand ?? (_activatePropertyEditorWindowCommand = new RelayCommand(() => OnActivateToolWindowRequested(PropertyEditor)));
        public ICommand ActivateComponentToolboxWindowCommand => _activateComponentToolboxWindowCommand ?? (_activateComponentToolboxWindowCommand = new RelayCommand(() => OnActivateToolWindowRequested(ComponentToolbox)));
        public ICommand ActivateProjectExplorerWindowCommand => _activateProjectExplorerWindowCommand ?? (_activateProjectExplorerWindowCommand = new RelayCommand(() => OnActivateToolWindowRequested(ProjectExplorer)));
        public ICommand ActivateLogViewerWindowCommand => _activateLogViewerWindowCommand ?? (_activateLogViewerWindowCommand = new RelayCommand(() => OnActivateToolWindowRequested(LogViewer)));

        public event Action<ToolWindowViewModel> ActivateToolWindowRequested;

        /// <summary>
        /// If the user cancels at the unsaved-changes prompt, the application keeps running and
        /// nothing else happens.
        /// </summary>
        public async Task ExitStudio()
        {
            var isOkToClose = await CanCloseProject();
            if (!isOkToClose)
                return;

            SaveSettingsRequested?.Invoke();

            // Closing stops the auto-saver and removes its recovery copy, which is offered at the
            // next start only after a crash. It comes after the settings are saved, which keep the
            // window layout with the project's schemas.
            _projectManager.CloseProject();

            Application.Current.Shutdown();
        }

        /// <summary>
        /// The checks can raise project events that show warnings, but they do not stop the send
        /// window from opening.
        /// </summary>
        private void SendConfiguration()
        {
            CheckForUnconnectedPortalSignals();
            CheckForConnectionSplittersWithoutIncomingConnection();
            ShowSendConfigurationWindow();
        }

        private void CheckForUnconnectedPortalSignals()
        {
            Project.Project.CheckForUnconnectedPortalSignals();
        }

        private void CheckForConnectionSplittersWithoutIncomingConnection()
        {
            Project.Project.CheckForConnectionSplittersWithoutIncomingConnection();
        }

        private void ShowSendConfigurationWindow()
        {
            var sendConfigurationViewModel = new SendConfigurationWindowViewModel(Project, Communicator, _interfaceScanner, _dialogService,
                new List<Firmware> { _firmwareManager.ActiveFirmwareBundle.Firmware });
            _dialogService.ShowDialog(sendConfigurationViewModel);
        }

        /// <summary>
        /// The connect dialog is modeless, so the window stays usable while the connection
        /// parameters are entered.
        /// </summary>
        private void OnConnectionRequired()
        {
            var enterConnectionParametersVm = new ConnectInterfaceViewModel(Communicator);
            _dialogService.ShowDialog(enterConnectionParametersVm, modal: false);
        }

        /// <summary>
        /// The network commands are enabled only while the communicator has at least one interface.
        /// </summary>
        public ICommand SetTestModeCommand => _setTestModeCommand ?? (_setTestModeCommand = new RelayCommand(() =>
        {
            SetTestMode(NetworkMode.InstallationTestMode);
        },()=>Communicator.Interfaces.Any()));

        public ICommand SetNormalModeCommand => _setNormalModeCommand ?? (_setNormalModeCommand = new RelayCommand(() =>
        {
            SetTestMode(NetworkMode.NormalNetworkMode);
        },()=>Communicator.Interfaces.Any()));

        /// <summary>
        /// Without a master unit in the project, destination and network address both stay 3; with
        /// one, its Id and NMEAAddress are used. For example, a master with Id 5 and NMEA address
        /// 20 gives destination 5, written to address 20.
        /// </summary>
        private void SetTestMode(NetworkMode mode)
        {
            byte destination = 3;
            byte networkAddress = 3;
            if (Project?.Project.GetMasterUnit() != null)
            {
                var masterUnit = Project.Project.GetMasterUnit();
                destination = masterUnit.Id;
                networkAddress = masterUnit.NMEAAddress;
            }

            var message = new NetworkControlModeChangePg
            {
                NetworkModeCommand = mode,
                EvveTraSource = Communicator.Communicator.StudioEvveTraId,
                EvveTraDestination = destination
            };

            // Test and normal mode share this path; InstallationTestMode is the test mode.
            Communicator.Communicator.Write(message, networkAddress);
        }

        public ICommand CreateNewProjectFromSystemCommand => _createNewProjectFromSystemCommand ?? (_createNewProjectFromSystemCommand = new RelayCommand(() => { CreateNewProjectFromSystem(); }, () => Communicator.Interfaces.Any()));

        /// <summary>
        /// Checks for unsaved changes first; the dialog gets the project manager and the
        /// communicator to build the project from the connected system.
        /// </summary>
        public async Task CreateNewProjectFromSystem()
        {
            var isOkToClose = await CanCloseProject();
            if (!isOkToClose)
                return;

            var createProjectFromSystemViewModel = new CreateProjectFromSystemViewModel(
                _firmwareManager,
                _projectManager,
                Communicator);

            _dialogService.ShowDialog(createProjectFromSystemViewModel);

        }

        public ICommand SetSystemUnitIdsCommand => _setSystemUnitIdsCommand ?? (_setSystemUnitIdsCommand = new RelayCommand(SetSystemUnitIds, () => Communicator.Interfaces.Any()));

        /// <summary>
        /// Without a project the dialog gets an empty unit list.
        /// </summary>
        public void SetSystemUnitIds()
        {
            var units = Project != null ? Project.Units.Select(u => u.Model) : Enumerable.Empty<Unit>();
            var dialog = new SetUnitIdWindowViewModel(new List<Firmware> { _firmwareManager.ActiveFirmwareBundle.Firmware }, Communicator, units);
            _dialogService.ShowDialog(dialog);
        }

        public ICommand UnsetMasterCommand => _unsetMasterCommand ?? (_unsetMasterCommand = new RelayCommand(UnsetMaster, () => Communicator.Interfaces.Any()));

        public void UnsetMaster()
        {
            var units = Project != null ? Project.Units.Select(u => u.Model) : Enumerable.Empty<Unit>();
            var dialog = new UnsetMasterDialogViewModel(new List<Firmware> { _firmwareManager.ActiveFirmwareBundle.Firmware }, Communicator, units);
            _dialogService.ShowDialog(dialog);
        }

        public ICommand StudioPreferencesCommand => _studioPreferencesCommand ?? (_studioPreferencesCommand = new RelayCommand(StudioPreferences));

        public void StudioPreferences()
        {
            var dialog = new StudioPreferencesWindowViewModel();
            OnStudioPreferencesRequested(dialog);
        }

        private void OnStudioPreferencesRequested(StudioPreferencesWindowViewModel model)
        {
            StudioPreferencesWindowRequest?.Invoke(model);
        }

        public event Action<StudioPreferencesWindowViewModel> StudioPreferencesWindowRequest;

        /// <summary>
        /// The firmware manager is offered only when no project is open.
        /// </summary>
        public ICommand ShowFirmwareManagerCommand => _showFirmwareManagerCommand ?? (_showFirmwareManagerCommand = new RelayCommand(ShowFirmwareManager, () => Project == null));

        public void ShowFirmwareManager()
        {
            OnFirmwareManagerRequested(new FirmwareManagerViewModel(_firmwareManager, _firmwareExporterService));
        }

        private void OnFirmwareManagerRequested(FirmwareManagerViewModel viewModel)
        {
            FirmwareManagerRequested?.Invoke(viewModel);
        }

        public event Action<FirmwareManagerViewModel> FirmwareManagerRequested;

        public ICommand SendFakeISOAddressClaimCommand => _sendFakeIsoAddressClaimCommand ?? (_sendFakeIsoAddressClaimCommand = new RelayCommand(SendFakeISOAddressClaim, () => Communicator.Interfaces.Any()));

        public void SendFakeISOAddressClaim()
        {
            var viewModel = new SendFakeISOAddressClaimDialogViewModel(Communicator);
            OnSendFakeISOAddressClaim(viewModel);
        }

        private void OnSendFakeISOAddressClaim(SendFakeISOAddressClaimDialogViewModel viewModel)
        {
            SendFakeISOAddressClaimRequested?.Invoke(viewModel);
        }

        public event Action<SendFakeISOAddressClaimDialogViewModel> SendFakeISOAddressClaimRequested;

        public ICommand ShowWDUFinderWindowCommand => _wduFinderWindowCommand ??= new RelayCommand(ShowWDUFinderWindow);

        private void ShowWDUFinderWindow()
        {
            this.SendMessage(new ShowWDUFinderWindowMessage());
        }

        public event Action<UnitViewModel> MasterUnitAlreadySetErrorMessageDisplaying;

        public void OnMasterUnitAlreadySetErrorMessageDisplaying(UnitViewModel currentMasterUnit)
        {
            MasterUnitAlreadySetErrorMessageDisplaying?.Invoke(currentMasterUnit);
        }

        public event Action<PortalInfoViewModel, ProjectViewModel> RemovePortalConfirmationRequested;

        public void OnRemovePortalConfirmationRequested(PortalInfoViewModel portal, ProjectViewModel project)
        {
            RemovePortalConfirmationRequested?.Invoke(portal, project);
        }

        public event Action<SignalInfoViewModel, PortalInfoViewModel, ProjectViewModel> RemoveSignalConfirmationRequested;

        public void OnRemoveSignalConfirmationRequested(SignalInfoViewModel signal, PortalInfoViewModel portal, ProjectViewModel project)
        {
            RemoveSignalConfirmationRequested?.Invoke(signal, portal, project);
        }

        public event Action<UnitViewModel, ProjectViewModel> RemoveUnitConfirmationRequested;

        internal void OnRemoveUnitConfirmationRequested(UnitViewModel unit, ProjectViewModel project)
        {
            RemoveUnitConfirmationRequested?.Invoke(unit, project);
        }

        public ICommand ToggleSystemStatusDisplayCommand => _toggleSystemStatusDisplayCommand ?? (_toggleSystemStatusDisplayCommand = new RelayCommand(ToggleSystemStatusDisplay, () => true));

        /// <summary>
        /// Turning the view off clears animation flags only on entries of the active schema
        /// designer; entries of other designers keep their flags. Turning it on only sets the flag,
        /// and animations follow with the next ChannelStatusPg.
        /// </summary>
        public void ToggleSystemStatusDisplay()
        {
            if (IsViewingSystemStatus)
            {
                // Set animation off for all entries
                foreach (var entry in ActiveSchemaDesigner?.Nodes.OfType<ConnectableSchemaNodeViewModel>().SelectMany(csn => csn.Entries.Where(e => e.IsAnimationActive)) ?? Enumerable.Empty<EntryViewModel>())
                {
                    entry.IsAnimationActive = false;
                }
                IsViewingSystemStatus = false;
                return;
            }
            IsViewingSystemStatus = true;
        }

        public ICommand ToggleExpandPortalsCommand => _toggleExpandPortalsCommand ?? (_toggleExpandPortalsCommand = new RelayCommand(ToggleExpandPortals, () => true));

        /// <summary>
        /// With no project the setter ignores the change, but ExpandPortalsMessage is still sent.
        /// </summary>
        public void ToggleExpandPortals()
        {
            IsExpandedPortalMode = !IsExpandedPortalMode;
            ExpandPortals();
        }

        public void ExpandPortals()
        {
            this.SendMessage(new ExpandPortalsMessage());
        }

        public ICommand UpgradeFirmwareCommand => _upgradeFirmwareCommand ?? (_upgradeFirmwareCommand = new RelayCommand(UpgradeFirmware, () => Communicator.Interfaces.Any()));

        public void UpgradeFirmware()
        {
            var model = new UpgradeFirmwareDialogViewModel(
                Communicator,
                _interfaceScanner,
                new List<Firmware> { _firmwareManager.ActiveFirmwareBundle.Firmware }.ToArray(),
                _dialogService,
                true);
            _dialogService.ShowDialog(model);
        }

        public event Action<HardwareTypeSupportViewModel, ChannelViewModel, ChannelDirection, ChannelDirection> InvalidChannelDirectionChangeOccurred;
        public void OnInvalidChannelDirectionChangeOccurred(HardwareTypeSupportViewModel removedHardwareSupport, ChannelViewModel channel, ChannelDirection nodeDirection, ChannelDirection newChannelDirection)
        {
            InvalidChannelDirectionChangeOccurred?.Invoke(removedHardwareSupport, channel, nodeDirection, newChannelDirection);
        }

        public CommunicatorViewModel Communicator
        {
            get => _communicator;
            set
            {
                if (_communicator == value) return;
                _communicator = value;
                RaisePropertyChanged(() => Communicator);
            }
        }

        /// <summary>
        /// For a project named "Plant" the title reads "Plant - " plus the window title text;
        /// outside the Production environment the build and cloud environment names are appended.
        /// </summary>
        public string Title => (Project != null
                                   ? Project.Name + " - " + MainWindowRes.WindowTitleText
                                   : MainWindowRes.WindowTitleText)
                               + (_cloudSettings.TargetEnvironment != TargetEnvironment.Production ? $" (BuildEnv:@{_cloudSettings.TargetEnvironment}, CloudEnv:@{_cloudSettings.ExternalTargetEnvironment})" : "");

        /// <summary>
        /// The setter tombstones the previous project view model before storing the new one, and
        /// the equality check keeps the same instance from being tombstoned. IsExpandedPortalMode
        /// is raised too, since it reads through Project.
        /// </summary>
        public new ProjectViewModel Project
        {
            get
            {
                return CurrentProject;
            }
            set
            {
                if (CurrentProject == value) return;
                CurrentProject?.Tombstone();
                CurrentProject = value;
                RaisePropertyChanged(() => Project);
                RaisePropertyChanged(() => IsExpandedPortalMode);
                RaisePropertyChanged(() => HasOpenedProject);
            }
        }

        public ProjectExplorerViewModel ProjectExplorer
        {
            get { return _projectExplorer; }
            set
            {
                if (_projectExplorer == value) return;
                _projectExplorer = value;
                RaisePropertyChanged(() => Project);
            }
        }

        public StatusRowViewModel StatusRow => _statusRow;

        public LogViewerViewModel LogViewer
        {
            get { return _logViewer; }
            set
            {
                if (_logViewer == value) return;
                _logViewer = value;
                RaisePropertyChanged(() => LogViewer);
            }
        }

        public PropertyEditorViewModel PropertyEditor
        {
            get { return _propertyEditor; }
            set
            {
                if (_propertyEditor == value) return;
                _propertyEditor = value;
                RaisePropertyChanged(() => PropertyEditor);
            }
        }

        public SearchResultViewModel SearchResult
        {
            get { return _searchResult; }
            set
            {
                if (_searchResult == value) return;
                _searchResult = value;
                RaisePropertyChanged(() => SearchResult);
            }
        }

        public ProjectInfoViewModel ProjectInfo => _projectInfo;

        public AccountInfoViewModel AccountInfo => _accountInfo;

        public ComponentToolboxViewModel ComponentToolbox
        {
            get { return _componentToolbox; }
            set
            {
                if (_componentToolbox == value) return;
                _componentToolbox = value;
                RaisePropertyChanged(() => ComponentToolbox);
            }
        }

        /// <summary>
        /// The old designer is deactivated before the new one is activated and rewritten; null on
        /// either side is allowed.
        /// </summary>
        public SchemaDesignerViewModel ActiveSchemaDesigner
        {
            get { return _activeSchemaDesigner; }
            set
            {
                if (_activeSchemaDesigner == value) return;
                _activeSchemaDesigner?.InActivate();
                _activeSchemaDesigner = value;
                _activeSchemaDesigner?.Activate();
                _activeSchemaDesigner?.Rewrite();
                RaisePropertyChanged(nameof(ActiveSchemaDesigner));
            }
        }

        public StatisticsViewModel Statistics
        {
            get { return _statistics; }
            set
            {
                if (_statistics == value) return;
                _statistics = value;
                RaisePropertyChanged(() => Statistics);
            }
        }

        public ObservableCollection<ToolWindowViewModel> AnchorableToolWindows
        {
            get { return _anchorableToolWindows; }
            set
            {
                if (_anchorableToolWindows == value) return;
                _anchorableToolWindows = value;
                RaisePropertyChanged(() => AnchorableToolWindows);
            }
        }

        /// <summary>
        /// Rebuilds the same collection in SortOrder order instead of replacing it, then activates
        /// the given designer through a message that UpdateActiveSchemaDesigner receives.
        /// </summary>
        public void ReArrangeDocumentOrder(SchemaDesignerViewModel objActiveDesigner)
        {
            _documentToolWindows.Clear();
            foreach (var designer in Project.SchemaDesigners.OrderBy(s => s.Schema.SortOrder))
            {
                _documentToolWindows.Add(designer);
            }
            RaisePropertyChanged(() => DocumentWindows);
            ActivateSchemaDesigner(objActiveDesigner);
        }

        private void ActivateSchemaDesigner(SchemaDesignerViewModel objActiveDesigner)
        {
            this.SendMessage(new ActivateSchemaDesigner { ActiveSchemaDesigner = objActiveDesigner });
        }

        public ObservableCollection<ToolWindowViewModel> DocumentWindows
        {
            get { return _documentToolWindows; }
            set
            {
                if (_documentToolWindows == value) return;
                _documentToolWindows = value;
                RaisePropertyChanged(() => DocumentWindows);
            }
        }

        public ObservableCollection<Language> Languages
        {
            get
            {
                return _languages;
            }
            set
            {
                if (_languages == value) return;
                _languages = value;
                RaisePropertyChanged(() => Languages);
            }
        }

        private void UserContextChanged(UserContextChangedMessage message)
        {
            RaisePropertyChanged(nameof(UserIsAuthorized));
            RaisePropertyChanged(nameof(CurrentUserPrincipal));
        }

        /// <summary>
        /// A null designer in the message is ignored, so this message never clears the active
        /// designer.
        /// </summary>
        private void UpdateActiveSchemaDesigner(ActivateSchemaDesigner activateMessage)
        {
            if (activateMessage.ActiveSchemaDesigner != null)
                ActiveSchemaDesigner = activateMessage.ActiveSchemaDesigner;
        }

        public Studio.Properties.Settings Settings { get; set; }

        public bool IsViewingSystemStatus
        {
            get
            {
                return _isViewingSystemStatus;
            }
            set
            {
                if (_isViewingSystemStatus == value)
                    return;
                _isViewingSystemStatus = value;
                RaisePropertyChanged(() => IsViewingSystemStatus);
            }
        }

        /// <summary>
        /// The value lives on the project model, so each project has its own; it reads false when
        /// no project is open.
        /// </summary>
        public bool IsExpandedPortalMode
        {
            get
            {
                return Project?.Project != null && Project.Project.ExpandedPortals;
            }
            set
            {
                if (Project?.Project == null)
                    return;
                if (Project.Project.ExpandedPortals == value)
                    return;
                Project.Project.ExpandedPortals = value;
                RaisePropertyChanged(() => IsExpandedPortalMode);
            }
        }


        public bool EnableLoggingFromSettings { get; private set; }

        /// <summary>
        /// Disposes the communicator and unregisters the Project and firmware observers; the
        /// firmware observer may be null when no project was open.
        /// </summary>
        public void Dispose()
        {
            Communicator.Dispose();

            _observer.UnregisterHandler(x => x.Project);
            _projectFirmwareObserver?.UnregisterHandler(x => x.CurrentFirmware);
        }

        public ICommand ShowAboutBoxCommand => _showAboutBoxCommand ?? (_showAboutBoxCommand = new RelayCommand(ShowAboutBox, () => true));

        public void ShowAboutBox()
        {
            OnAboutBoxRequested();
        }

        public event Action AboutBoxRequested;

        public void OnAboutBoxRequested()
        {
            AboutBoxRequested?.Invoke();
        }

        public class Language
        {
            public string Name { get; set; }
            public string Tag { get; set; }
        }

        /// <summary>
        /// The link comes from the settings; the command is enabled only when that link is
        /// non-empty.
        /// </summary>
        public void EvveTraStudioSupport()
        {
            OpenUrlHelper.OpenBrowser(Studio.Properties.Settings.Default.EvveTraSupportChannelLink);
        }
        protected virtual void OnActivateToolWindowRequested(ToolWindowViewModel obj)
        {
            ActivateToolWindowRequested?.Invoke(obj);
        }

        internal class PasteStartPositionRequest
        {
            public PasteStartPositionRequest()
            {
            }
        }
    }
}
