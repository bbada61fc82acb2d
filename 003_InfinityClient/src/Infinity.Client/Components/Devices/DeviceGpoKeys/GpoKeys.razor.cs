/*
 * Shows the GPO keys of an intercom and its expansion panels for the current key page, as a column
 * of GpoKeysPanel components followed by a GpoFixedKeysPanel, plus a Delete context button for the
 * selected GPO key. OnParametersSet builds the ordered device list: panels above, then the
 * intercom, then panels below. BuildRenderTree walks that list and gives each panel the starting
 * key index of its keys on the page. StateService events re-render the component; OnInitialized
 * subscribes to them and Dispose removes the handlers. Delete asks for confirmation and then sends
 * an API remove command.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Enums;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Infinity.Client.Components.Devices.DeviceGpoKeys
{
    public class GpoKeys : ComponentBase, IDisposable
    {
        [Parameter]
        public int TabIndex { get; set; }

        [Parameter]
        public IDevice? Intercom { get; set; }

        [Parameter]
        public GpoFunction? SelectedItem { get; set; }

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        [Inject]
        private DialogService dialogService { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private DataService dataService { get; set; }

        [Inject]
        private DeviceLayoutService deviceLayoutService { get; set; }

        /// <summary>
        /// Ordered list of devices to draw, rebuilt on each parameter set; its order sets how key
        /// numbers are handed out across the panels.
        /// </summary>
        private List<IDevice> combinedPanelExpansions = new List<IDevice>();

        private Dictionary<Type, List<ContextButton>> contextButtons = new Dictionary<Type, List<ContextButton>>();

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (Intercom != null && Intercom is IHasKeys hasKeys)
            {
                // Leaves out the reply key whenever HasReplyKey is true or null, because the test
                // is != false. For example, a KeyCount of 12 with a reply key gives 11 intercom
                // keys.
                var intercomKeyCount = hasKeys.KeyCount - (hasKeys.HasReplyKey != false ? 1 : 0);
                // SelectedKeyPage counts from 1, so page 1 gives pageIndex 0.
                var pageIndex = stateService.SelectedKeyPage - 1;
                // One page covers the intercom keys plus the keys of every ExpansionPanel-typed
                // device in the list. For example, 11 intercom keys and two 16-key panels give 43
                // keys per page.
                var keysPerPage = combinedPanelExpansions.Where(x => ((ITyped)x).Type == DeviceType.ExpansionPanel).Sum(x => ((IHasKeys)x).KeyCount) + intercomKeyCount;
                // Expansion panel keys start right after the intercom keys of the page. With 43
                // keys per page, page 2 puts the intercom at 43 and the first panel at 54.
                var expansionOffset = keysPerPage * pageIndex + intercomKeyCount;
                var intercomOffset = keysPerPage * pageIndex;

                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "flex flex-row w-full h-[calc(100%_-_30px)]");
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "flex flex-col gap-1 grow");

                // expansionOffset grows only after each panel, so panels above and below the
                // intercom share one running count. For example, on page 1 with panel A (16 keys)
                // above and panel B below, the intercom starts at 0, A at 11 and B at 27.
                foreach (var device in combinedPanelExpansions)
                {
                    if (device is Shared.Dtos.Intercom)
                    {
                        __builder.OpenComponent<GpoKeysPanel>(4);
                        __builder.AddComponentParameter(5, "Device", device);
                        __builder.AddComponentParameter(6, "KeyDevice", Intercom);
                        __builder.AddComponentParameter(7, "KeyOffset", intercomOffset);
                        __builder.CloseComponent();
                    }
                    else
                    {
                        __builder.OpenComponent<GpoKeysPanel>(8);
                        __builder.AddComponentParameter(9, "Device", device);
                        __builder.AddComponentParameter(10, "KeyDevice", Intercom);
                        __builder.AddComponentParameter(11, "KeyOffset", expansionOffset);
                        __builder.CloseComponent();

                        if (device is IHasKeys deviceKeys)
                        {
                            // Moves the running offset past this panel's keys so the next panel
                            // starts after them.
                            expansionOffset += (device is Shared.Dtos.Intercom) ? intercomKeyCount : deviceKeys.KeyCount;
                        }
                    }
                }

                // The fixed keys panel is always drawn after the device panels, even when the
                // device list is empty.
                __builder.OpenComponent<GpoFixedKeysPanel>(12);
                __builder.AddComponentParameter(13, "Device", Intercom);
                __builder.CloseComponent();

                __builder.CloseElement();

                // Context buttons appear only while a GPO key is selected in StateService;
                // GpoKeysPanel.OnClick sets that selection.
                if (stateService.SelectedGpoKey != null)
                {
                    __builder.OpenComponent<ContextButtons>(14);
                    __builder.AddComponentParameter(15, "Data", stateService.SelectedGpoKey);
                    __builder.AddComponentParameter(16, "GlobalButtons", globalButtons);
                    __builder.CloseComponent();
                }

                __builder.CloseElement();
            }
        }

        protected override void OnParametersSet()
        {
            // Cleared first so repeated parameter sets do not add devices twice.
            combinedPanelExpansions.Clear();
            if (Intercom != null && Intercom is Shared.Dtos.Intercom intercom)
            {
                // Looks up the stored intercom by id, because its ExpansionPanels id list decides
                // which panels are attached.
                var liveIntercom = dataService.Data.Intercoms.GetIntercom(intercom.Id);
                // When Meta is set, only the intercom itself is shown, with no expansion panels.
                if (intercom.Meta != null)
                {
                    combinedPanelExpansions.Add(Intercom);
                }
                else
                {
                    if (liveIntercom != null)
                    {
                        // Takes panels with a non-empty Id that the live intercom lists, IsAbove
                        // ones before the intercom and the rest after it, each group in data
                        // order.
                        combinedPanelExpansions.AddRange(dataService.Data.ExpansionPanels.Where(x => !string.IsNullOrEmpty(x.Id) && liveIntercom.ExpansionPanels.Contains(x.Id) && x.IsAbove));
                        combinedPanelExpansions.Add(Intercom);
                        combinedPanelExpansions.AddRange(dataService.Data.ExpansionPanels.Where(x => !string.IsNullOrEmpty(x.Id) && liveIntercom.ExpansionPanels.Contains(x.Id) && !x.IsAbove));
                    }
                }
            }
            base.OnParametersSet();
        }

        protected override void OnInitialized()
        {
            // Both events re-render this component, and Dispose removes the same handlers.
            stateService.StateChange += StateHasChanged;
            stateService.SelectedGpoKeyChanged += StateHasChanged;
            // Built once per component; the Delete action acts on whatever key is selected when it
            // runs.
            globalButtons = new List<ContextButton>
            {
                new ContextButton
                {
                    Text = "Delete",
                    DataId = "GpoKeysDelete",
                    Action = (x) =>
                    {
                        DeleteKey();
                    },
                    Colour = "dashboard-button-cancel"
                },
            };
        }

        private List<ContextButton>? globalButtons;

        public void OnClick(GpoFunction key)
        {
            SelectedItem = key;
        }

        private void DeleteKey()
        {
            if (stateService.SelectedGpoKey != null && Intercom is Shared.Dtos.Intercom intercom)
            {
                // The confirmation text puts the lowercased localized word for key in place of
                // {i}; the command runs only if the user confirms.
                dialogService.ShowAreYouSure(localizer[Resource.areyousuredelete].Value.Replace("{i}", localizer[Resource.key].Value.ToLower()), async void () =>
                {
                    // Reads SelectedGpoKey when the user confirms, not when Delete was clicked.
                    // The selection is cleared only after the remove command has been awaited.
                    await apiService.SendCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.GpoFunction(Shared.ApiCommand.Create(), stateService.SelectedGpoKey.Id)));
                    stateService.SelectedGpoKey = null;
                });
            }
        }

        public void Dispose()
        {
            stateService.StateChange -= StateHasChanged;
            stateService.SelectedGpoKeyChanged -= StateHasChanged;
        }
    }
}
