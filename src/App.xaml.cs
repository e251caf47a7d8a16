using System.IO;
using System.IO.Abstractions;
using System.Net.Http;
using System.Windows;
using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.ViewModels;
using DiskSpaceCleaner.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace DiskSpaceCleaner
{
    /// <summary>
    /// Builds the container with every service, view model and window, creates the databases and
    /// shows the main window. DSC_BACKEND_URL, DSC_AI_BASE_URL and DSC_AI_KEY point the program at
    /// its servers.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set in OnStartup once the container is built, before any window exists; null until then.
        /// </summary>
        public static IServiceProvider? ServiceProvider { get; private set; }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // One per-user folder holds both databases and the hard-link backup file.
            // CreateDirectory does nothing when the folder already exists, and SQLite needs the
            // folder before it can create a file in it.
            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DiskSpaceCleaner");
            Directory.CreateDirectory(dataFolder);
            // With the variable unset the client has no BaseAddress, and AIAnalysisService then
            // asks SecureNetworkService for its host.
            var backendClient = CreateHttpClient("DSC_BACKEND_URL");
            var aiClient = CreateHttpClient("DSC_AI_BASE_URL");

            var services = new ServiceCollection();
            services.AddLogging(builder => builder.AddDebug());
            services.AddDbContextFactory<DataDbContext>(options => options.UseSqlite($"Data Source={Path.Combine(dataFolder, "data.db")}"));
            services.AddDbContextFactory<ConfigDbContext>(options => options.UseSqlite($"Data Source={Path.Combine(dataFolder, "config.db")}"));
            // Resolving ConfigDbContext directly gives a new context from the factory on every
            // resolution.
            services.AddTransient(sp => sp.GetRequiredService<IDbContextFactory<ConfigDbContext>>().CreateDbContext());
            services.AddSingleton<IFileSystem, FileSystem>();
            services.AddSingleton<AppSettings>();
            services.AddSingleton<DatabaseService>();
            services.AddSingleton<ICryptoService, CryptoService>();
            services.AddSingleton<IHardwareService, HardwareService>();
            services.AddSingleton<IApiClient>(sp => new ApiClient(backendClient, sp.GetRequiredService<ILogger<ApiClient>>()));
            // SecureNetworkService and AIAnalysisService share the one AI client;
            // ActivatorUtilities fills their other parameters from the container.
            services.AddSingleton(sp => ActivatorUtilities.CreateInstance<SecureNetworkService>(sp, aiClient));
            services.AddSingleton<IAIAnalysisService>(sp => ActivatorUtilities.CreateInstance<AIAnalysisService>(sp, aiClient));
            services.AddTransient<SecureActivationService>();
            services.AddSingleton<ILicenseValidationService, LicenseValidationService>();
            services.AddSingleton<ITutorialService, TutorialService>();
            services.AddSingleton<ISymbolicLinkService, SymbolicLinkService>();
            services.AddSingleton<IHardLinkBackupService>(sp => ActivatorUtilities.CreateInstance<HardLinkBackupService>(sp, Path.Combine(dataFolder, "hardlink_backups.json")));
            services.AddSingleton<IFileOperationService, FileOperationService>();
            services.AddSingleton<IFolderExplorationService, FolderExplorationService>();
            services.AddSingleton<IPathMatchingService, PathMatchingService>();
            services.AddSingleton<IFolderDescriptionService, FolderDescriptionService>();
            services.AddSingleton<IMigrationSuggestionService, MigrationSuggestionService>();
            services.AddSingleton<IProgramFilesScanService, ProgramFilesScanService>();
            services.AddSingleton<ScanService>();
            services.AddSingleton<MftScanService>();
            services.AddSingleton<IAutoCleanService, AutoCleanService>();
            services.AddTransient<MainViewModel>();
            services.AddTransient<AutoCleanViewModel>();
            services.AddTransient<ActivationViewModel>();
            services.AddTransient<MainWindow>();
            services.AddTransient<AutoCleanWindow>();
            services.AddTransient<ActivationPromptWindow>();
            var provider = services.BuildServiceProvider();
            ServiceProvider = provider;

            // EnsureCreated builds the schema only for a missing database and leaves an existing
            // file as it is. Both databases are created before the key below is stored.
            using (var context = provider.GetRequiredService<IDbContextFactory<DataDbContext>>().CreateDbContext())
            {
                context.Database.EnsureCreated();
            }
            using (var context = provider.GetRequiredService<IDbContextFactory<ConfigDbContext>>().CreateDbContext())
            {
                context.Database.EnsureCreated();
            }

            var aiKey = Environment.GetEnvironmentVariable("DSC_AI_KEY");
            if (!string.IsNullOrEmpty(aiKey))
            {
                // Stored encrypted, and overwritten on every start while DSC_AI_KEY is set;
                // IsEnabledAsync only checks that this setting is not empty.
                await provider.GetRequiredService<DatabaseService>().SetSettingAsync("OpenAIApiKey", provider.GetRequiredService<ICryptoService>().Encrypt(aiKey));
            }
            await provider.GetRequiredService<IHardLinkBackupService>().LoadBackupsFromJsonAsync();
            // Not awaited, so the main window opens without waiting for the sync.
            _ = provider.GetRequiredService<IFolderDescriptionService>().SyncDescriptionsFromExternalApiAsync();

            MainWindow = provider.GetRequiredService<MainWindow>();
            MainWindow.Show();
        }

        private static HttpClient CreateHttpClient(string baseAddressVariable)
        {
            var baseAddress = Environment.GetEnvironmentVariable(baseAddressVariable);
            // A set value must be an absolute URI, or the Uri constructor throws during startup.
            return string.IsNullOrEmpty(baseAddress) ? new HttpClient() : new HttpClient { BaseAddress = new Uri(baseAddress) };
        }
    }
}
