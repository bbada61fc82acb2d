using Infinity.Client;
using Infinity.Client.Components;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddClientServices();

await builder.Build().RunAsync();

namespace Infinity.Client
{
    public static class ClientServices
    {
        /// <summary>
        /// The services the components inject, and the DTO renderers <see cref="DtoVisualizer"/> looks up.
        /// </summary>
        public static IServiceCollection AddClientServices(this IServiceCollection services)
        {
            services.AddLocalization();
            services.AddSingleton(sp => (IJSInProcessRuntime)sp.GetRequiredService<IJSRuntime>());
            services.AddSingleton<ICookie, Cookie>();
            services.AddSingleton<LoggingService>();
            services.AddSingleton<StateService>();
            services.AddSingleton<DataService>();
            services.AddSingleton<DialogService>();
            services.AddSingleton<CommandPipelineService>();
            services.AddSingleton<ApiService>();
            services.AddSingleton<UserService>();
            services.AddSingleton<DragDropService>();
            services.AddSingleton<ConfigService>();
            services.AddSingleton<AudioService>();
            services.AddSingleton<DeviceLayoutService>();
            services.AddSingleton<TailwindColourService>();
            services.AddSingleton<ContextMenuService>();
            DtoRendererRegistry.RegisterRenderersFromAssembly(typeof(ClientServices).Assembly);
            return services;
        }
    }
}
