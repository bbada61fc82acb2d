/*
 * Renders a dialog for adding the bound device to scenes and zones, or removing it from them,
 * shown as two lists of clickable tiles. A tile is marked as selected when the device is a member.
 * For scenes, membership is read from stateService.DeviceSceneMembership. For zones, it is
 * computed per zone by CheckZoneMembership. A DEVICESCENES system command is sent at
 * initialization and again after every scene click. The component re-renders whenever stateService
 * raises StateChange; it subscribes in OnInitialized and unsubscribes in Dispose. Clicking a tile
 * sends a Release command if the device is already a member, or an Adopt command if it is not.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Devices
{
    public class AssignDeviceDialog : ComponentBase, IDisposable
    {
        [Inject]
        private TailwindColourService tailwindColourService { get; set; }
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }
        [Inject]
        private StateService stateService { get; set; }
        [Inject]
        private ApiService apiService { get; set; }
        [Inject]
        private DataService dataService { get; set; }

        [Parameter]
        public IDevice Device { get; set; }
        /// <summary>
        /// Holds the text typed into the search box; the onchange binder assigns it when the input
        /// loses focus or the user presses Enter.
        /// </summary>
        private string search { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without a device the component renders nothing at all, not even the empty dialog
            // frame.
            if (Device == null)
            {
                return;
            }

            // The numbers passed to the builder are fixed sequence positions that the renderer
            // uses to diff one render against the next. Positions inside the loops repeat for
            // every item, much as they would in Razor markup.
            builder.OpenComponent<OkOnlyDialog>(0);
            builder.AddComponentParameter(1, "Title", localizer[Resource.assigntoscene].Value);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "flex flex-col gap-1 w-full p-2");

                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "flex flex-row");
                content.OpenElement(7, "label");
                content.AddAttribute(8, "class", "min-w-[180px] text-right pr-4");
                content.AddAttribute(9, "for", "name");
                content.AddContent(10, localizer[Resource.search].Value);
                content.CloseElement();
                content.OpenElement(12, "input");
                content.AddAttribute(13, "type", "text");
                content.AddAttribute(14, "class", "w-full text-dashboard-input");
                content.AddAttribute(15, "id", "name");
                // FormatValue together with CreateBinder and SetUpdatesAttributeName is the same
                // pattern that @bind generates. It lets the renderer know that the change event
                // already updated "value", so the field and the DOM stay in step.
                content.AddAttribute(16, "value", BindConverter.FormatValue(search));
                content.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, value => search = value, search));
                content.SetUpdatesAttributeName("value");
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(19, "div");
                content.AddAttribute(20, "class", "flex flex-col");
                content.OpenElement(21, "label");
                content.AddAttribute(22, "class", "min-w-[180px] text-center pr-4");
                content.AddAttribute(23, "for", "name");
                content.AddContent(24, localizer[Resource.scenes].Value);
                content.CloseElement();
                content.OpenComponent<FlowList>(26);
                content.AddAttribute(27, "ChildContent", (RenderFragment)(sceneList =>
                {
                    foreach (Scene scene in dataService.Data.Scenes)
                    {
                        // Scenes that are null or have no Id are skipped, because the Id is needed
                        // both for the membership lookup and for the command sent on click.
                        if (scene is null || string.IsNullOrEmpty(scene.Id))
                        {
                            continue;
                        }

                        // Membership is captured once per scene during the render. The click
                        // lambda reuses this captured value, so a tile shown as selected sends
                        // Release and an unselected tile sends Adopt.
                        bool isMember = stateService.DeviceSceneMembership.Contains(scene.Id);
                        sceneList.OpenElement(28, "div");
                        sceneList.AddAttribute(29, "class", "bg-dashboard-item text-white rounded-md m-1");
                        sceneList.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => SceneClick(scene, isMember)));
                        sceneList.OpenElement(31, "div");
                        sceneList.AddAttribute(32, "class", "h-full w-full flex items-center");
                        sceneList.OpenComponent<DtoVisualizer>(33);
                        sceneList.AddComponentParameter(34, "Data", scene);
                        sceneList.AddComponentParameter(35, "IsSelected", isMember);
                        sceneList.CloseComponent();
                        sceneList.CloseElement();
                        sceneList.CloseElement();
                    }
                }));
                content.CloseComponent();
                content.CloseElement();

                content.OpenElement(37, "div");
                content.AddAttribute(38, "class", "flex flex-col");
                content.OpenElement(39, "label");
                content.AddAttribute(40, "class", "min-w-[180px] text-center pr-4");
                content.AddAttribute(41, "for", "name");
                content.AddContent(42, localizer[Resource.zones].Value);
                content.CloseElement();
                content.OpenComponent<FlowList>(44);
                content.AddAttribute(45, "ChildContent", (RenderFragment)(outerList =>
                {
                    // The zone tiles sit in a FlowList nested inside the outer FlowList, so they
                    // are laid out by the inner list's child content.
                    outerList.OpenComponent<FlowList>(46);
                    outerList.AddAttribute(47, "ChildContent", (RenderFragment)(zoneList =>
                    {
                        foreach (Zone zone in dataService.Data.Zones)
                        {
                            // Zones with a null Members collection are skipped before
                            // CheckZoneMembership is called on them.
                            if (zone is null || string.IsNullOrEmpty(zone.Id) || zone.Members == null)
                            {
                                continue;
                            }

                            bool isMember = zone.CheckZoneMembership(Device);
                            zoneList.OpenElement(48, "div");
                            zoneList.AddAttribute(49, "class", "bg-dashboard-item text-white rounded-md m-1");
                            zoneList.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => ZoneClick(zone, isMember)));
                            zoneList.OpenElement(51, "div");
                            zoneList.AddAttribute(52, "class", "h-full w-full flex items-center");
                            zoneList.OpenComponent<DtoVisualizer>(53);
                            zoneList.AddComponentParameter(54, "Data", zone);
                            zoneList.AddComponentParameter(55, "IsSelected", isMember);
                            zoneList.CloseComponent();
                            zoneList.CloseElement();
                            zoneList.CloseElement();
                        }
                    }));
                    outerList.CloseComponent();
                }));
                content.CloseComponent();
                content.CloseElement();

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The handler is attached before the await. As a result, a StateChange raised while the
        /// DEVICESCENES request is in flight still triggers a re-render.
        /// </summary>
        protected override async void OnInitialized()
        {
            // StateHasChanged is attached directly as the event handler. Removing that same method
            // group in Dispose detaches it again.
            stateService.StateChange += StateHasChanged;
            await RefreshSceneMembership();
        }

        /// <summary>
        /// Sends the DEVICE and DEVICETYPE parameters. DEVICETYPE is the runtime class name, for
        /// example "Intercom" for a Shared.Dtos.Intercom device. When Device is null, no command is
        /// sent.
        /// </summary>
        private async Task RefreshSceneMembership()
        {
            if (Device != null)
            {
                await apiService.SendCommandAsync(ApiCommandHelpers.System(ApiCommand.Create(), "DEVICESCENES").AddParameters("DEVICE", Device.Id, "DEVICETYPE", Device.GetType().Name));
            }
        }

        void IDisposable.Dispose()
        {
            // Detaches the handler so that the service no longer calls StateHasChanged on this
            // component after it has been removed.
            stateService.StateChange -= StateHasChanged;
        }

        /// <summary>
        /// Builds a zone command for zone.Id and chooses Release or Adopt from the membership
        /// captured at render time. The type tag passed is "Intercom" or "VirtualPort" according to
        /// the device's class. For a device of any other type, no command is sent.
        /// </summary>
        private async Task ZoneClick(Zone zone, bool isMember)
        {
            if (isMember)
            {
                isMember = !isMember;
                if (Device is Shared.Dtos.Intercom)
                {
                    await apiService.SendCommandAsync(ApiCommandHelpers.Zone(ApiCommand.Create(), zone.Id).Release("Intercom", Device.Id));
                }
                else if (Device is VirtualPort)
                {
                    await apiService.SendCommandAsync(ApiCommandHelpers.Zone(ApiCommand.Create(), zone.Id).Release("VirtualPort", Device.Id));
                }

            }
            else
            {
                isMember = !isMember;
                if (Device is Shared.Dtos.Intercom)
                {
                    await apiService.SendCommandAsync(ApiCommandHelpers.Zone(ApiCommand.Create(), zone.Id).Adopt("Intercom", Device.Id));
                }
                else if (Device is VirtualPort)
                {
                    await apiService.SendCommandAsync(ApiCommandHelpers.Zone(ApiCommand.Create(), zone.Id).Adopt("VirtualPort", Device.Id));
                }
            }
        }

        /// <summary>
        /// Works like ZoneClick but targets the scene with scene.Id. Once the command completes, it
        /// also re-requests the device's scenes.
        /// </summary>
        private async Task SceneClick(Scene scene, bool isMember)
        {
            if (isMember)
            {
                isMember = !isMember;
                if (Device is Shared.Dtos.Intercom)
                {
                    await apiService.SendCommandAsync(ApiCommandHelpers.Scene(ApiCommand.Create(), scene.Id).Release("Intercom", Device.Id));
                }
                else if (Device is VirtualPort)
                {
                    await apiService.SendCommandAsync(ApiCommandHelpers.Scene(ApiCommand.Create(), scene.Id).Release("VirtualPort", Device.Id));
                }
            }
            else
            {
                isMember = !isMember;
                if (Device is Shared.Dtos.Intercom)
                {
                    await apiService.SendCommandAsync(ApiCommandHelpers.Scene(ApiCommand.Create(), scene.Id).Adopt("Intercom", Device.Id));
                }
                else if (Device is VirtualPort)
                {
                    await apiService.SendCommandAsync(ApiCommandHelpers.Scene(ApiCommand.Create(), scene.Id).Adopt("VirtualPort", Device.Id));
                }
            }

            // Runs only after the Adopt or Release call has been awaited, so the DEVICESCENES
            // request is issued after the membership change was sent.
            await RefreshSceneMembership();
        }
    }
}
