using Infinity.Server.Middleware;
using Infinity.Server.Services;
using Infinity.Server.Services.AppOutput;
using Infinity.Server.Services.Audio;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.Configuration;
using Infinity.Server.Services.Environment;
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.IntercomApi;
using Infinity.Server.Services.JsonApi;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Server.Services.Security;
using Infinity.Server.Services.UnobservedError;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting.WindowsServices;
using Serilog;

namespace Infinity.Server;

public class Program
{
    public static async Task Main(string[] args)
    {
        if (OperatingSystem.IsWindows())
        {
            if (args.Contains("--install"))
            {
                ServiceControl.ReinstallService();
                return;
            }
            ServiceControl.EnsureOnlyVersion();
        }

        var app = Build(args);
        await StartAsync(app);
        await app.StartAsync();
        await app.WaitForShutdownAsync();
        await StopAsync(app);
    }

    /// <summary>
    /// Reads the settings, registers the services and maps the endpoints.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = typeof(Program).Assembly.GetName().Name,
            ContentRootPath = WindowsServiceHelpers.IsWindowsService() ? AppContext.BaseDirectory : null
        });
        builder.WebHost.UseStaticWebAssets();
        builder.Services.AddWindowsService();

        var environment = CreateEnvironment(builder.Configuration, builder.Environment.ContentRootPath);
        builder.Configuration.AddJsonFile(environment.ConfigFilePath, optional: true, reloadOnChange: true);
        environment.DatabasePath = Path.GetFullPath(builder.Configuration.GetValue("Database:Path", "db.dat"), environment.AppDataPath);
        environment.DefaultAdminUser = builder.Configuration.GetValue("AdminAccount:Username", "admin");
        environment.DefaultAdminPassword = builder.Configuration.GetValue("AdminAccount:Password", "admin");

        builder.Services.AddSerilog((services, logger) => logger
            .MinimumLevel.Is(LogExtensions.LogLevelFromConfig(builder.Configuration, "Logging:LogLevel:Default"))
            .MinimumLevel.Override("Microsoft.AspNetCore", LogExtensions.LogLevelFromConfig(builder.Configuration, "Logging:LogLevel:Microsoft_AspNetCore"))
            .WriteTo.Console()
            .WriteTo.File(environment.LogFilePath, rollingInterval: RollingInterval.Day)
            .WriteTo.Sink(services.GetRequiredService<InMemoryLogSink>()));

        builder.Services.AddInfinityServices(builder.Configuration);
        builder.Services.Replace(ServiceDescriptor.Singleton(environment));
        builder.Services.AddSingleton<JsonApiService>();
        builder.Services.AddControllers();
        builder.Services.AddRazorPages(options => options.RootDirectory = "/src/Infinity.Server/Pages");
        builder.Services.AddSignalR(options => options.MaximumReceiveMessageSize = 16 * 1024 * 1024);
        builder.Services.AddHttpClient();
        builder.Services.AddHttpForwarder();
        builder.Services.AddSingleton(new HttpMessageInvoker(new SocketsHttpHandler
        {
            UseProxy = false,
            AllowAutoRedirect = false,
            UseCookies = false
        }));

        var app = builder.Build();

        app.UseWebSockets();
        app.UseBlazorFrameworkFiles();
        app.UseStaticFiles();
        app.UseRouting();
        app.UseMiddleware<JwtValidationMiddleware>();
        app.MapControllers();
        app.MapRazorPages();
        app.MapHub<InfinityApiService>("/apiservice");
        app.MapHub<ConfigService>("/configservice");
        app.MapHub<LivewireAudioService>("/audioservice");
        app.Services.GetRequiredService<JsonApiService>().RegisterEndPoints(app);
        app.MapFallbackToFile("index.html");
        return app;
    }

    /// <summary>
    /// Loads the data and sets the server's own loops going.
    /// </summary>
    public static async Task StartAsync(WebApplication app)
    {
        DataObjectBase.PrecalcReflection();
        var environment = app.Services.GetRequiredService<EnvironmentService>();
        var dataService = app.Services.GetRequiredService<DataService>();
        await dataService.LoadAsync();
        dataService.PregenerateApiCache();
        dataService.StartIngestTimer();
        app.Services.GetRequiredService<SecurityService>().LoadCommandStringAuthorization();
        ApiClient.INTERCOM_API_TIMEOUT = app.Configuration.GetValue("Networking:WebApiTimeout", 3000);
        app.Services.GetRequiredService<UnobservedErrorService>();
        app.Services.GetRequiredService<AppOutputService>();
        app.Services.GetRequiredService<CommandPipelineService>().Start();
        app.Services.GetRequiredService<ILivewireAdvertisementService>().StartListeners();
        LogFileCleanup.Start(environment.AppDataPath, app.Configuration.GetValue("Logging:LogFiles:RetentionDays", 30), 24);
        JwtValidationMiddleware.IsEnabled = !dataService.Data.IsConfigRequired;
    }

    /// <summary>
    /// Once the host has stopped: lets the pipeline finish the commands it holds, stops it before it takes another
    /// and saves the database, so that the process never ends in the middle of a save.
    /// </summary>
    public static async Task StopAsync(WebApplication app)
    {
        var pipeline = app.Services.GetRequiredService<CommandPipelineService>();
        // the pipeline's thread runs on from here as it completes this command, so it is stopped before its next one
        await pipeline.EnqueueAndWaitForCompletionAsync(ApiCommand.Create().System("NONE").Query(), null);
        pipeline.Stop();
        await app.Services.GetRequiredService<DataService>().SaveAsync();
        await app.DisposeAsync();
    }

    /// <summary>
    /// The data folder (`DataPath`, else Infinity under the user's local application data, else `data` under the
    /// content root) holds the user settings, the database, the logs and the uploaded files.
    /// </summary>
    private static EnvironmentService CreateEnvironment(IConfiguration configuration, string contentRoot)
    {
        var appDataPath = configuration["DataPath"];
        if (string.IsNullOrEmpty(appDataPath))
        {
            var userFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            appDataPath = string.IsNullOrEmpty(userFolder) ? Path.Combine(contentRoot, "data") : Path.Combine(userFolder, "Infinity");
        }
        appDataPath = Path.GetFullPath(appDataPath, contentRoot);

        var environment = new EnvironmentService
        {
            AppDataPath = appDataPath,
            ConfigFilePath = Path.Combine(appDataPath, "appsettings.user.json"),
            LogFilePath = Path.Combine(appDataPath, "log.log"),
            FilesPath = Path.Combine(appDataPath, "Files"),
            IsLinux = OperatingSystem.IsLinux(),
        };
        Directory.CreateDirectory(environment.FilesPath);
        return environment;
    }
}
