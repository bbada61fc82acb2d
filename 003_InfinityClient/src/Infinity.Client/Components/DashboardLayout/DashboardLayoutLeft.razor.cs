/*
 * Renders the left part of the dashboard: a scrolling device list on top and, below it, a panel
 * for the device currently selected in the shared StateService. The lower panel shows status
 * banners, then a tab set chosen by the device's runtime type: key, GPI and GPO tabs for an
 * Intercom with keys, or one simple tab for an expansion panel, node or virtual port, plus a web
 * preview tab for web links. The component re-renders whenever StateService raises its change
 * events. It subscribes to them on initialization and unsubscribes on Dispose. The render tree is
 * built by hand, with fixed sequence numbers spread across the helper methods.
 */
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Enums;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.DashboardLayout
{
    public partial class DashboardLayoutLeft : ComponentBase, IDisposable
    {
        /// <summary>
        /// Services come from dependency injection; only apiService, dialogService, localizer and
        /// stateService are read in this class.
        /// </summary>
        [Inject]
        private ApiService apiService { get; set; }

        [Inject]
        private DialogService dialogService { get; set; }

        [Inject]
        private DataService dataService { get; set; }

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private DragDropService dragDropService { get; set; }


        [Inject]
        private StateService stateService { get; set; }

        /// <summary>
        /// Hooks StateHasChanged to both state events, so any change to the selection or tabs in
        /// StateService redraws this panel.
        /// </summary>
        protected override void OnInitialized()
        {
            stateService.StateChange += StateHasChanged;

            //We don't want to change the order of tabs so rerender whenever the selected tab is changed
            stateService.SelectedTopRightTabChanged += StateHasChanged;
        }
        /// <summary>
        /// Removes exactly the delegates added in OnInitialized. A method group converted twice
        /// yields equal delegates, so the removal matches. Without it the service would keep
        /// calling StateHasChanged on a disposed component.
        /// </summary>
        public void Dispose()
        {
            stateService.StateChange -= StateHasChanged;
            stateService.SelectedTopRightTabChanged -= StateHasChanged;
        }

        /// <summary>
        /// Sequence numbers passed to the builder are literals, unique across this method and its
        /// helpers (banners 7–18, key header 23–30, key tabs 32–58, web link 75–90). Blazor's
        /// diffing pairs frames by these numbers, so a new frame needs a new unused number rather
        /// than a renumbering of existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only the first selected item drives which tabs appear; a null selection leaves
            // device null.
            IDataObject? device = stateService?.SelectedDevice?.FirstOrDefault();
            // With no selection the lifted comparison null > 1 is false, so an empty selection
            // takes the single-device path and renders an empty lower panel.
            bool multipleSelected = stateService?.SelectedDevice?.Count > 1;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-col w-[60%] min-w-[60%] h-full");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mr-1 rounded-tr-md grow overflow-y-auto bg-dashboard-background p-1 max-h-[50%]");
            builder.OpenComponent<Infinity.Client.Components.Devices.Devices>(4);
            builder.CloseComponent();
            builder.CloseElement();

            // Two or more selected items replace the whole lower panel with a static notice.
            if (!multipleSelected)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "mr-1 bg-dashboard-background p-1 grow-0 align-bottom h-[50%]");

                // Banners need a single IDevice. A selected item that is not an IDevice gets no
                // banners but can still get tabs below.
                if (stateService.SelectedDevice != null && stateService.SelectedDevice.Count == 1 && stateService.SelectedDevice.First() is IDevice selected)
                {
                    RenderStatusBanners(builder, selected);
                }

                // An Intercom with zero keys, or one that is not an IDevice, falls through to the
                // ExpansionPanel, Node and VirtualPort checks. If none of those match, it gets no
                // tab set.
                if (device is Intercom && device is IHasKeys hasKeys && device is IDevice keyDevice && hasKeys.KeyCount > 0)
                {
                    builder.OpenComponent<TabControl>(19);
                    builder.AddComponentParameter(20, "SelectedTab", stateService.SelectedKeyTab);
                    // Two-way binding: the TabControl reports the chosen key tab back into
                    // StateService, so the selection survives re-renders and is shared with other
                    // readers of SelectedKeyTab.
                    builder.AddComponentParameter(21, "SelectedTabChanged", EventCallback.Factory.Create<string>(this, value => stateService.SelectedKeyTab = value));
                    // The header fragment and the tab pages are separate callbacks; each closes
                    // over the same device captured for this render.
                    builder.AddAttribute(22, "TabBoxItem", (RenderFragment)(tabBox => RenderKeyTabHeader(tabBox, device)));
                    builder.AddAttribute(31, "ChildContent", (RenderFragment)(tabs => RenderKeyTabs(tabs, device, keyDevice)));
                    builder.CloseComponent();
                }
                else if (device is ExpansionPanel)
                {
                    builder.OpenComponent<TabControl>(59);
                    builder.AddAttribute(60, "ChildContent", (RenderFragment)(tabs =>
                    {
                        tabs.OpenComponent<TabPage>(61);
                        tabs.AddComponentParameter(62, "Title", localizer[Resource.expansion].Value);
                        tabs.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else if (device is Node)
                {
                    builder.OpenComponent<TabControl>(63);
                    builder.AddAttribute(64, "ChildContent", (RenderFragment)(tabs =>
                    {
                        tabs.OpenComponent<TabPage>(65);
                        tabs.AddComponentParameter(66, "Title", "Node");
                        tabs.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else if (device is VirtualPort)
                {
                    builder.OpenComponent<TabControl>(67);
                    builder.AddAttribute(68, "ChildContent", (RenderFragment)(tabs =>
                    {
                        tabs.OpenComponent<TabPage>(69);
                        tabs.AddComponentParameter(70, "Title", "Virtual Port");
                        tabs.AddAttribute(71, "ChildContent", (RenderFragment)(page =>
                        {
                            page.OpenElement(72, "div");
                            page.AddAttribute(73, "class", "flex flex-col justify-center items-center");
                            page.OpenComponent<Infinity.Client.Components.Devices.VirtualPortKeys.VirtualPortKeys>(74);
                            page.CloseComponent();
                            page.CloseElement();
                        }));
                        tabs.CloseComponent();
                    }));
                    builder.CloseComponent();
                }

                // This check stands outside the if/else chain above, so a web link gets its
                // preview tab whatever that chain rendered.
                if (device is Shared.Dtos.WebLink webLink)
                {
                    RenderWebLink(builder, webLink);
                }

                builder.CloseElement();
            }
            else
            {
                // Written as one markup block with its own sequence number, so it does not collide
                // with the frames of the single-device branch.
                builder.AddMarkupContent(91, "<div class=\"mr-1 bg-dashboard-background p-1 grow-0 align-bottom h-[50%]\">\n            Multiple devices selected\n        </div>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Shows the banners describing why a device cannot be reached
        /// </summary>
        private void RenderStatusBanners(RenderTreeBuilder builder, IDevice selected)
        {
            // The banner checks are independent, so one device can show several banners at once.
            // For example, a manual, offline device in error state with invalid firmware shows the
            // yellow, red and orange banners.
            if (!selected.IsOnline)
            {
                // Non-manual offline devices get the red banner about missing advertisements.
                // Manual ones get a yellow notice instead, worded for virtual panels and intercoms
                // or for other devices.
                if (!selected.IsManual)
                {
                    builder.AddMarkupContent(7, "<div class=\"text-white flex justify-between items-center\" style=\"background:red\"><span>Dashboard cannot communicate with this device, no advertisements have been received.</span></div>");
                }
                else if (((ITyped)selected).Type == DeviceType.VirtualPanel || ((ITyped)selected).Type == DeviceType.VirtualIntercom)
                {
                    builder.AddMarkupContent(8, "<div class=\"flex justify-between items-center text-black\" style=\"background:yellow\"><span class=\"text-black\">This is a manual virtual device and will not be uploaded, you may provision it on the edit dialog.</span></div>");
                }
                else
                {
                    builder.AddMarkupContent(9, "<div class=\"text-white flex justify-between items-center text-black\" style=\"background:yellow\"><span class=\"text-black\">This is a manual device and will not be uploaded.</span></div>");
                }
            }

            // The error banner is the only one with an action: its Enable button runs ResetDevice,
            // which asks for confirmation before clearing the error flag on the server.
            if (selected.IsErrorState)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "flex justify-between items-center");
                builder.AddAttribute(12, "style", "background:red");
                builder.AddMarkupContent(13, "<span>Dashboard cannot communicate with this device, there is an error, see error tab for more details.</span>\n                        ");
                builder.OpenComponent<Infinity.Client.Components.Buttons.DashboardButton>(14);
                builder.AddComponentParameter(15, "Text", "Enable");
                builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, ResetDevice));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Devices without IHasFirmware never show the firmware banner.
            if (selected is IHasFirmware firmware && !firmware.IsFirmwareValid)
            {
                builder.AddMarkupContent(17, "<div class=\"text-white flex justify-between items-center\" style=\"background:orange\"><span>Dashboard cannot communicate with this device, it's firmware doesn't meet the required version.</span></div>");
            }

            if (selected.IsUnAuthorized)
            {
                builder.AddMarkupContent(18, "<div class=\"text-white flex justify-between items-center\" style=\"background:green;\"><span>Dashboard cannot communicate with this device, authentication failed.</span></div>");
            }
        }

        /// <summary>
        /// Header of the key tabs with the device name and its key pages
        /// </summary>
        private void RenderKeyTabHeader(RenderTreeBuilder builder, IDataObject device)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "flex items-end justify-end flex-row flex-grow");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "flex justify-center items-center h-full flex-grow");
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "text-xl");
            // Direct cast: a device that is not INamed throws InvalidCastException while the
            // header renders.
            builder.AddContent(29, ((INamed)device).Name);
            builder.CloseElement();
            builder.CloseElement();

            // The KeyPages control is left out for beltpacks and virtual intercoms.
            if (device is Intercom intercom && intercom.Type != DeviceType.Beltpack && intercom.Type != DeviceType.VirtualIntercom)
            {
                builder.OpenComponent<Infinity.Client.Components.Devices.DeviceKeys.KeyPages>(30);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Tabs for the keys, GPI and GPO of a device, plus an error tab when the device is in error
        /// </summary>
        private void RenderKeyTabs(RenderTreeBuilder builder, IDataObject device, IDevice keyDevice)
        {
            // All three fixed pages use TabName "Left"; their titles come from localized
            // resources, while the error tab's title is a literal.
            builder.OpenComponent<TabPage>(32);
            builder.AddComponentParameter(33, "TabName", "Left");
            builder.AddComponentParameter(34, "Title", localizer[Resource.keys].Value);
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenElement(36, "div");
                page.AddAttribute(37, "class", "flex flex-col");
                page.OpenComponent<Infinity.Client.Components.Devices.DeviceKeys.Keys>(38);
                // Each page gets the same IDevice view of the selected intercom under the
                // parameter name "Intercom".
                page.AddComponentParameter(39, "Intercom", keyDevice);
                page.CloseComponent();
                page.CloseElement();
            }));
            builder.CloseComponent();

            // The whitespace markup between pages is kept as its own frame, with its own sequence
            // number.
            builder.AddMarkupContent(40, "\n                        ");

            builder.OpenComponent<TabPage>(41);
            builder.AddComponentParameter(42, "TabName", "Left");
            builder.AddComponentParameter(43, "Title", localizer[Resource.gpi].Value);
            builder.AddAttribute(44, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenComponent<Infinity.Client.Components.Devices.DeviceGpiKeys.GpiKeys>(45);
                page.AddComponentParameter(46, "Intercom", keyDevice);
                page.CloseComponent();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(47, "\n                        ");

            builder.OpenComponent<TabPage>(48);
            builder.AddComponentParameter(49, "TabName", "Left");
            builder.AddComponentParameter(50, "Title", localizer[Resource.gpo].Value);
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenComponent<Infinity.Client.Components.Devices.DeviceGpoKeys.GpoKeys>(52);
                page.AddComponentParameter(53, "Intercom", keyDevice);
                page.CloseComponent();
            }));
            builder.CloseComponent();

            // The error tab only exists while the device is in error state, so it appears and
            // disappears as that flag changes between renders.
            if (keyDevice.IsErrorState)
            {
                builder.OpenComponent<TabPage>(54);
                builder.AddComponentParameter(55, "Title", "Error!");
                builder.AddComponentParameter(56, "TabTextColour", "Red");
                // RenderErrorDetails returns a RenderFragment, which AddContent renders in place
                // inside the page.
                builder.AddAttribute(57, "ChildContent", (RenderFragment)(page => page.AddContent(58, RenderErrorDetails(device))));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Web preview tab, either embedding the site or asking the user to navigate
        /// </summary>
        private void RenderWebLink(RenderTreeBuilder builder, Shared.Dtos.WebLink webLink)
        {
            // ShowPreviewInKeys picks between an embedded iframe and a plain "Click Navigate"
            // message; both sit in a one-page TabControl titled "Web Preview".
            if (webLink.ShowPreviewInKeys)
            {
                builder.OpenComponent<TabControl>(75);
                builder.AddAttribute(76, "ChildContent", (RenderFragment)(tabs =>
                {
                    tabs.OpenComponent<TabPage>(77);
                    tabs.AddComponentParameter(78, "Title", "Web Preview");
                    tabs.AddAttribute(79, "ChildContent", (RenderFragment)(page =>
                    {
                        page.OpenElement(80, "div");
                        page.AddAttribute(81, "class", "flex flex-col justify-center items-center h-full");
                        // With UseProxy the frame loads a relative path built from the link's Id,
                        // for example Id 5 gives "./Proxy/weblink/5/". Otherwise it loads the
                        // stored Address with a trailing slash appended.
                        string source = webLink.UseProxy
                            ? "./Proxy/weblink/" + webLink.Id + "/"
                            : webLink.Address + "/";
                        page.OpenElement(82, "iframe");
                        page.AddAttribute(83, "class", "border-1 border-white h-full w-full");
                        page.AddAttribute(84, "src", source);
                        page.CloseElement();
                        page.CloseElement();
                    }));
                    tabs.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<TabControl>(85);
                builder.AddAttribute(86, "ChildContent", (RenderFragment)(tabs =>
                {
                    tabs.OpenComponent<TabPage>(87);
                    tabs.AddComponentParameter(88, "Title", "Web Preview");
                    tabs.AddAttribute(89, "ChildContent", (RenderFragment)(page =>
                    {
                        page.AddMarkupContent(90, "<div class=\"flex flex-col justify-center items-center h-full\"><p>Click Navigate to visit this site</p></div>");
                    }));
                    tabs.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// This make another tab visible that shows error details
        /// </summary>
        private RenderFragment RenderErrorDetails(IDataObject device) => builder =>
        {
            if (device == null || stateService?.SelectedScene != null)
                return;

            // The checks run in priority order: error state, then IP exclusion, invalid firmware,
            // unauthorized, and offline. Each matching branch returns, so at most one message is
            // emitted. That is why every branch can reuse sequence number 0.
            if (device is Infinity.Shared.Dtos.IDevice iDevice)
            {
                if (iDevice.IsErrorState)
                {
                    // In error state the device's LastError text is shown as-is, rather than a
                    // coloured message box.
                    builder.AddContent(0, iDevice.LastError);
                    return;
                }

                if (iDevice.IsIpExcluded)
                {
                    builder.AddContent(0, ErrorMessage("This device has been excluded by IP filter.", "red", "white"));
                    return;
                }

                // Only devices that also implement IHasFirmware reach the firmware check; others
                // skip to the authorization check.
                if (device is Infinity.Shared.Dtos.IHasFirmware iHasFirmware)
                {
                    if (!iHasFirmware.IsFirmwareValid)
                    {
                        builder.AddContent(0, ErrorMessage("This device's firmware version does not meet the minimum required version.", "orange", "white"));
                        return;
                    }
                }

                if (iDevice.IsUnAuthorized)
                {
                    builder.AddContent(0, ErrorMessage("This has login details set. You must provide the login information.", "green", "white"));
                    return;
                }

                // Reached only when none of the earlier conditions hold, so an offline device in
                // error state shows its LastError instead.
                if (!iDevice.IsOnline)
                {
                    builder.AddContent(0, ErrorMessage("This device is offline", "red", "white"));
                }
            }
        };

        /// <summary>
        /// Error message
        /// </summary>
        private MarkupString ErrorMessage(string message, string backgroundColour, string foregroundColour)
        {
            return new MarkupString($@"<div class=""h-[25px] w-full text-white"" style=""background:{backgroundColour};foregroud:{foregroundColour}"">{message}</div><DashboardButton Text=""Enabled""/>");
        }

        /// <summary>
        /// Sets IsErrorState to false on current device
        /// </summary>
        private void ResetDevice()
        {
            IDevice? selectedDevice = stateService.SelectedDevice?.FirstOrDefault() as IDevice;
            if (selectedDevice is ICommandStringMappable mappable)
            {
                // Nothing is sent until the user confirms; the update runs inside the dialog's
                // async callback.
                dialogService.ShowAreYouSure("Are you sure you want to enable this device again?", async () =>
                {
                    // Builds an update command addressed by the device's command string and Id,
                    // with a single parameter setting IsErrorState to false.
                    await (apiService.SendCommandAsync(ApiCommand.Create()
                                    .CommandString(mappable.CommandString)
                                    .ID(selectedDevice.Id)
                                    .Update()
                                    .AddParameter("IsErrorState", false)));

                    // Clearing the selection after the command completes makes the lower panel
                    // render with no device, since a null selection takes the single-device path
                    // with nothing to show.
                    stateService.SelectedDevice = null;

                });
            }
        }

    }
}
