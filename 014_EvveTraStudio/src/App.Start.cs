using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using AuthorizationService.Client;
using AuthorizationService.Client.Proxies;
using EvveTra.Communication;
using EvveTra.Communication.Services;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;
using EvveTra.Infrastructure.Logging;
using EvveTra.Installer.UpdateManager;
using EvveTra.Studio.Contexts;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Infrastructure.AutoMapper;
using EvveTra.Studio.IO;
using EvveTra.Studio.IO.ProjectFileConverters;
using EvveTra.Studio.Logging;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core.DialogService;
using FileService.Client;
using FileService.Client.Proxies;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NotificationService.Client;

namespace EvveTra.Studio
{
    /// <summary>
    /// The start of the Studio: configuration, logging and mapping, the container, the sign-in and
    /// licence check, then the main window.
    /// </summary>
    public partial class App
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: false)
                .Build();

            // One instance serves as the cloud Settings and as the Studio's CustomSettings.
            var settings = configuration.Get<CustomSettings>();
            CurrentTargetEnvironment = settings.TargetEnvironment;

            // The user context comes before logging, whose enricher reads the user's id.
            var userContext = new UserContext();

            var services = new ServiceCollection();
            services.AddSingleton<IConfiguration>(configuration);
            services.AddSingleton(settings);
            services.AddSingleton<Settings>(settings);
            services.AddSingleton<IUserContext>(userContext);
            services.AddLogging(settings, configuration, userContext);

            // The logger factory goes to the static factory before the services are registered:
            // the update manager is built at its registration and takes its logger then.
            var loggerFactory = services.BuildServiceProvider().GetRequiredService<ILoggerFactory>();
            services.AddSingleton(loggerFactory);
            DefaultLoggerFactory.Factory = loggerFactory;

            AddServices(services, configuration);
            var serviceProvider = services.BuildServiceProvider();

            AutoMapperConfiguration.Initialize();

            // The chosen language applies to every resource string read from here on.
            var culture = new CultureInfo(Studio.Properties.Settings.Default.Culture);
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // Sign-in and licence: as after the account dialog at any later time, the Studio
            // closes unless the user is signed in with a valid licence or signed in offline.
            var dialogService = serviceProvider.GetRequiredService<IDialogService>();
            dialogService.ShowDialog(serviceProvider.GetRequiredService<AccountSettingsViewModel>(), false);
            if (!userContext.IsAuthorizedOffline && (!userContext.IsAuthorized || !userContext.HasValidLicense))
            {
                Shutdown();
                return;
            }

            var mainWindow = serviceProvider.GetRequiredService<MainWindow>();
            MainWindow = mainWindow;
            mainWindow.Show();

            await mainWindow.ViewModel.Init(e.Args.FirstOrDefault());

            // Update notices go to the status row, which Init has created.
            serviceProvider.GetRequiredService<StudioUpdateNotifier>().Start();
        }

        private static void AddServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddSquirrelUpdateManager(c => c.PackageUri = configuration["UpdatePackageUri"]);
            services.AddSingleton<StudioUpdateNotifier>();

            services.AddSingleton<IEventAggregator, MessengerEventAggregator>();
            services.AddSingleton<IDialogService, DialogService>();
            services.AddSingleton<INetworkMonitor, NetworkMonitor>();
            services.AddSingleton<IStorageAdapter, LocalStorageAdapter>();
            services.AddSingleton<IStoragePaths, StoragePaths>();
            services.AddSingleton<IZipPackageAdapter, ZipPackageAdapter>();

            // Cloud clients, on the environment that the configuration names.
            services.AddSingleton<ITargetEnvironmentResolver, ConfigurationTargetEnvironmentResolver>();
            services.AddSingleton<IHttpClientConfiguration, HttpClientConfiguration>();
            services.AddSingleton<IHttpClient, EvveTra.Infrastructure.Http.Core.HttpClient>();
            services.AddSingleton<ILicensesApi, LicensesApi>();
            services.AddSingleton<IUserLicensesApi, UserLicensesApi>();
            services.AddSingleton<IUsersApi, UsersApi>();
            services.AddSingleton<INodesApi, NodesApi>();
            services.AddSingleton<INodeUsersApi, NodeUsersApi>();
            services.AddSingleton<IContentsApi, ContentsApi>();
            services.AddSingleton<IReleaseNotesApi, ReleaseNotesApi>();

            // Account and licence.
            services.AddSingleton<SavedUserManager>();
            services.AddSingleton<AuthorizationManager>();
            services.AddSingleton<LicenseManager>();
            services.AddSingleton<AuthorizeUserViewModel>();
            services.AddSingleton<LicenseSettingViewModel>();
            services.AddSingleton<AccountSettingsViewModel>();

            // Firmware.
            services.AddSingleton<ICloudSwitchingPackageStorageAdapter, CloudSwitchingPackageStorageAdapter>();
            services.AddSingleton<IFirmwareManager, FirmwareManager>();
            services.AddSingleton<FirmwareExportService>();

            // Projects.
            services.AddSingleton<IProjectFileUpgrader, ProjectFileUpgrader>();
            services.AddSingleton<IProjectLoader, ProjectLoader>();
            services.AddSingleton<RecentProjectsManager>();
            services.AddSingleton<RecoveredProjectsManager>();
            services.AddSingleton<ProjectAutoSaver>();
            services.AddSingleton<ProjectFileSyncLockService>();
            services.AddSingleton<ProjectFileSyncService>();
            services.AddSingleton<ProjectManager>();

            // The bus.
            services.AddSingleton<Communicator>();
            services.AddSingleton<InterfaceScanner>();
            services.AddSingleton<UsbDeviceChangeDetector>();
            services.AddSingleton<CommunicatorViewModel>();

            // The main window and the view models it is given.
            services.AddSingleton<FileBrowserViewModel>();
            services.AddSingleton<StartPageViewModel>();
            services.AddSingleton<MainWindowViewModel>();
            services.AddSingleton<MainWindow>();
        }
    }
}
