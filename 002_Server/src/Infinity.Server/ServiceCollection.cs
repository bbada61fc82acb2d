/*
 * Registers the server's services with the dependency-injection container, binds one configuration
 * section to options and adds a set of command processors under a shared interface. Every service
 * registration is a singleton, so each type is built once, on first resolution, and shared by all
 * consumers. Registration order does not set construction order, except that the command
 * processors come back in this order when enumerated.
 */
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.CommandPipeline.CommandProcessors;
using Infinity.Server.Services.Configuration;
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Docker;
using Infinity.Server.Services.Lwrp;
using Infinity.Server.Services.Security;
using Infinity.Server.Services;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Server.Services.Environment;
using Infinity.Server.Services.Audio;
using Microsoft.Extensions.Options;
using Infinity.Server.Services.Transactions;
using Infinity.Server.Services.IntercomApi;
using Infinity.Server.Services.AppOutput;
using Infinity.Server.Services.Renderers;
using Infinity.Server.Services.Sap;

namespace Infinity.Server
{
    public static class ServiceCollection
    {
        /// <summary>
        /// Called during startup with the application configuration; it registers nothing
        /// conditionally.
        /// </summary>
        public static void AddInfinityServices(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton<Services.UnobservedError.UnobservedErrorService>();

            // Binds the section to DockerConfiguration options, which consumers read through
            // IOptions; a missing section leaves default values rather than failing.
            services.Configure<DockerConfiguration>(configuration.GetSection("Networking:Docker"));

            // Concrete-type registrations: consumers must request the class itself, not an
            // interface.
            services.AddSingleton<DataService>();
            services.AddSingleton<EnvironmentService>();
            services.AddSingleton<InfinityApiService>();
            services.AddSingleton<CommandPipelineService>();
            services.AddSingleton<LwrpService>();
            // Interface registrations: consumers resolve the interface and receive the
            // implementation named here, so changing the class on this line changes it for every
            // consumer.
            services.AddSingleton<ILivewireAdvertisementService, LivewireAdvertisementService2>();
            services.AddSingleton<ILivewireAdvertisementServiceConfigLoader, LivewireAdvertisementServiceConfigLoader>();
            services.AddSingleton<RendererService>();
            services.AddSingleton<TransactionService>();
            services.AddSingleton<IntercomApiService>();
            services.AddSingleton<PanelSecurityService>();
            services.AddSingleton<PanelNetworkingService>();
            services.AddSingleton<LwrpSecurityService>();
            services.AddSingleton<SapService>();
            services.AddSingleton<AppOutputService>();
            services.AddSingleton<SecurityService>();
            services.AddSingleton<LivewireAudioService>();
            services.AddSingleton<ConfigService>();
            // The sink's buffer is static, so this singleton and any other instance of the sink
            // see the same events.
            services.AddSingleton<InMemoryLogSink>();
            services.AddSingleton<DockerService>();

            // add command processors
            services.AddSingleton<ICommandProcessor, IntercomCommandProcessor>();
            services.AddSingleton<ICommandProcessor, SystemCommandProcessor>();
            services.AddSingleton<ICommandProcessor, LwrpCommandProcessor>();
            services.AddSingleton<ICommandProcessor, ExpansionPanelCommandProcessor>();
            services.AddSingleton<ICommandProcessor, NodeCommandProcessor>();
            services.AddSingleton<ICommandProcessor, SourceCommandProcessor>();
            services.AddSingleton<ICommandProcessor, SapSourceCommandProcessor>();
            services.AddSingleton<ICommandProcessor, DestinationCommandProcessor>();
            services.AddSingleton<ICommandProcessor, GroupCommandProcessor>();
            services.AddSingleton<ICommandProcessor, IngestCommandProcessor>();
            services.AddSingleton<ICommandProcessor, RendererCommandProcessor>();
            services.AddSingleton<ICommandProcessor, IfbCommandProcessor>();
            services.AddSingleton<ICommandProcessor, PartyLineCommandProcessor>();
            services.AddSingleton<ICommandProcessor, KeyCommandProcessor>();
            services.AddSingleton<ICommandProcessor, VirtualPortCommandProcessor>();
            services.AddSingleton<ICommandProcessor, GpiPortCommandProcessor>();
            services.AddSingleton<ICommandProcessor, GpoPortCommandProcessor>();
            services.AddSingleton<ICommandProcessor, GpiFixedFunctionCommandProcessor>();
            services.AddSingleton<ICommandProcessor, GpoFixedFunctionCommandProcessor>();
            services.AddSingleton<ICommandProcessor, GpiFunctionCommandProcessor>();
            services.AddSingleton<ICommandProcessor, GpoFunctionCommandProcessor>();
            services.AddSingleton<ICommandProcessor, ZoneCommandProcessor>();
            services.AddSingleton<ICommandProcessor, SceneCommandProcessor>();
            services.AddSingleton<ICommandProcessor, FirmwareCommandProcessor>();
            services.AddSingleton<ICommandProcessor, UserCommandProcessor>();
            services.AddSingleton<ICommandProcessor, UserGroupCommandProcessor>();
            services.AddSingleton<ICommandProcessor, SecurityCommandProcessor>();
            services.AddSingleton<ICommandProcessor, ManualAdvertCommandProcessor>();
            services.AddSingleton<ICommandProcessor, WebLinkCommandProcessor>();
            services.AddSingleton<ICommandProcessor, CustomColourCommandProcessor>();
            // A new processor needs only another line here, and its position decides where it
            // appears when the set is enumerated.
            services.AddSingleton<ICommandProcessor, DockerCommandProcessor>();

        }
    }
}
