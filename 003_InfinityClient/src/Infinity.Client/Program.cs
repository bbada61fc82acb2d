using Infinity.Client;
using Infinity.Client.Components;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");

builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddLocalization();
builder.Services.AddSingleton(sp => (IJSInProcessRuntime)sp.GetRequiredService<IJSRuntime>());
builder.Services.AddSingleton<ICookie, Cookie>();
builder.Services.AddSingleton<LoggingService>();
builder.Services.AddSingleton<StateService>();
builder.Services.AddSingleton<DataService>();
builder.Services.AddSingleton<DialogService>();
builder.Services.AddSingleton<CommandPipelineService>();
builder.Services.AddSingleton<ApiService>();
builder.Services.AddSingleton<UserService>();
builder.Services.AddSingleton<DragDropService>();
builder.Services.AddSingleton<ConfigService>();
builder.Services.AddSingleton<AudioService>();
builder.Services.AddSingleton<DeviceLayoutService>();
builder.Services.AddSingleton<TailwindColourService>();
builder.Services.AddSingleton<ContextMenuService>();

DtoRendererRegistry.RegisterRenderersFromAssembly(typeof(Program).Assembly);

await builder.Build().RunAsync();
