/*
 * Builds the settings view as one TabControl whose pages depend on the caller's role and on the
 * loaded data. If ApiService reports an admin, the pages appear in the order Configuration,
 * Firmware, Database, Logs, Discovery, Containers and Renderers; Containers is present only when
 * DockerServers holds at least one entry. Otherwise the TabControl is rendered with no pages at
 * all. Only the Firmware title comes from the localizer; the other titles are fixed English
 * strings.
 */
using Infinity.Client.Components.Renderers;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.DashboardLayout
{
    public class SettingsLayout : ComponentBase
    {
        // The data that is currently loaded.
        [Parameter]
        public Data Database { get; set; } = default!;

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; } = default!;

        [Inject]
        private DataService dataService { get; set; } = default!;

        [Inject]
        private ApiService apiService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex h-full bg-dashboard-background");
            // The ChildContent fragment runs each time the TabControl renders, so the role and
            // Docker checks inside it are re-evaluated at that point rather than once.
            builder.OpenComponent<TabControl>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(tabs =>
            {
                // IsAdmin is checked on every render, so a change of role shows or hides these
                // pages the next time the component renders.
                if (apiService.IsAdmin())
                {
                    tabs.OpenComponent<TabPage>(4);
                    tabs.AddComponentParameter(5, "Title", "Configuration");
                    tabs.AddAttribute(6, "ChildContent", (RenderFragment)(page =>
                    {
                        page.OpenComponent<Config.Configuration>(7);
                        page.CloseComponent();
                    }));
                    tabs.CloseComponent();
                    tabs.AddMarkupContent(8, "\n                ");
                    tabs.OpenComponent<TabPage>(9);
                    tabs.AddComponentParameter(10, "Title", localizer[Resource.firmware].Value);
                    tabs.AddAttribute(11, "ChildContent", (RenderFragment)(page =>
                    {
                        page.OpenComponent<Firmware.FirmwareManager>(12);
                        page.CloseComponent();
                    }));
                    tabs.CloseComponent();
                }

                // This second admin check gates the remaining diagnostic pages. Each page keeps
                // its own sequence numbers, so the renderer can match pages correctly when the
                // conditional ones come and go.
                if (apiService.IsAdmin())
                {
                    tabs.OpenComponent<TabPage>(13);
                    tabs.AddComponentParameter(14, "Title", "Database");
                    tabs.AddAttribute(15, "ChildContent", (RenderFragment)(page =>
                    {
                        page.OpenComponent<Debug.ServerDataViewer>(16);
                        page.CloseComponent();
                    }));
                    tabs.CloseComponent();
                    tabs.OpenComponent<TabPage>(17);
                    tabs.AddComponentParameter(18, "Title", "Logs");
                    tabs.AddAttribute(19, "ChildContent", (RenderFragment)(page =>
                    {
                        page.OpenComponent<Debug.LogViewer>(20);
                        page.CloseComponent();
                    }));
                    tabs.CloseComponent();
                    tabs.OpenComponent<TabPage>(21);
                    tabs.AddComponentParameter(22, "Title", "Discovery");
                    tabs.AddAttribute(23, "ChildContent", (RenderFragment)(page =>
                    {
                        page.OpenComponent<Debug.Adverts>(24);
                        page.CloseComponent();
                    }));
                    tabs.CloseComponent();
                    // Example: an admin with zero Docker servers sees six tabs, and Renderers
                    // keeps its sequence numbers 29 to 32. Once a server is added, a seventh tab
                    // appears before Renderers.
                    if (dataService.Data.DockerServers.Count > 0)
                    {
                        tabs.OpenComponent<TabPage>(25);
                        tabs.AddComponentParameter(26, "Title", "Containers");
                        tabs.AddAttribute(27, "ChildContent", (RenderFragment)(page =>
                        {
                            page.OpenComponent<Debug.DockerContainers>(28);
                            page.CloseComponent();
                        }));
                        tabs.CloseComponent();
                    }
                    // Renderers is always the last admin page, after Containers when that page is
                    // shown.
                    tabs.OpenComponent<TabPage>(29);
                    tabs.AddComponentParameter(30, "Title", "Renderers");
                    tabs.AddAttribute(31, "ChildContent", (RenderFragment)(page =>
                    {
                        page.OpenComponent<Renderers.Renderers>(32);
                        page.CloseComponent();
                    }));
                    tabs.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
