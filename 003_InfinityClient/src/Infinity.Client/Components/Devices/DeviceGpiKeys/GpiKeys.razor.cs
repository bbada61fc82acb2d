/*
 * Lays out the GPI key editor for one intercom. Its key panel and its expansion panels are stacked
 * in display order, followed by the fixed keys, with a Delete button beside them for the selected
 * GPI function. OnParametersSet rebuilds the panel list, and rendering walks that list to give
 * each panel its starting key number for the current key page. The component redraws whenever the
 * state service raises its state or selected-GPI-key events. A confirmed delete sends a remove
 * command for stateService.SelectedGpiKey and then clears that selection.
 */
using Infinity.Shared;
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;


namespace Infinity.Client.Components.Devices.DeviceGpiKeys
{
    public partial class GpiKeys : ComponentBase, IDisposable
    {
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
        private DeviceLayoutService deviceLayoutService {  get; set; }

        [Parameter]
        public int TabIndex { get; set; }
        [Parameter]
        public IDevice? Intercom { get; set; }

        [Parameter]
        public GpiFunction? SelectedItem { get; set; }
        [Parameter]
        public IDevice? KeyDevice { get; set; }

        private Dictionary<Type, List<ContextButton>> contextButtons = new Dictionary<Type, List<ContextButton>>();
        /// <summary>
        /// Holds the panels above the intercom, then the intercom itself, then the panels below. It
        /// is rebuilt on every parameter set and read only by BuildRenderTree.
        /// </summary>
        private List<IDevice> combinedPanelExpansions = new List<IDevice>();

        List<ContextButton>? globalButtons = null;

        protected override void OnParametersSet()
        {
            // Cleared first so panels from a previous Intercom don't remain. If Intercom is not an
            // Intercom DTO, the list stays empty and no panels are drawn. Each group keeps the
            // order of dataService.Data.ExpansionPanels, not the order of
            // intercom.ExpansionPanels.
            combinedPanelExpansions.Clear();
            if (Intercom is Shared.Dtos.Intercom intercom)
            {
                combinedPanelExpansions.AddRange(dataService.Data.ExpansionPanels.Where(x => !string.IsNullOrEmpty(x.Id) && intercom.ExpansionPanels.Contains(x.Id) && x.IsAbove));
                combinedPanelExpansions.Add(Intercom);
                combinedPanelExpansions.AddRange(dataService.Data.ExpansionPanels.Where(x => !string.IsNullOrEmpty(x.Id) && intercom.ExpansionPanels.Contains(x.Id) && !x.IsAbove));
            }
        }

        protected override void OnInitialized()
        {
            // StateHasChanged is subscribed directly, so any state change or new GPI key selection
            // redraws this component. Dispose must remove both handlers.
            stateService.StateChange += StateHasChanged;
            stateService.SelectedGpiKeyChanged += StateHasChanged;

            // Created once. The Delete button ignores the item it is passed and always acts on
            // stateService.SelectedGpiKey.
            globalButtons = new List<ContextButton>()
            {
                new ContextButton()
                {
                    Text = "Delete",
                    DataId = "GpiKeysDelete",
                    Action = (IDataObject x) => {DeleteKey(); },
                    Colour = "dashboard-button-cancel"
                },

            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is drawn unless Intercom is set and implements IHasKeys.
            if (Intercom != null)
            {
                if (Intercom is IHasKeys intercom)
                {
                    // A reply key is not counted among the intercom's pageable keys. Example:
                    // KeyCount 13 with a reply key gives keyCount 12. With two Type 3 panels of 10
                    // keys each, allKeys is 32. On page 2 (index 1), the intercom starts at
                    // keyOffsetL 32, and the two expansion panels start at 44 and 54.
                    int keyCount = intercom.KeyCount - (intercom.HasReplyKey ? 1 : 0);

                    int dynamicKeyCount = keyCount;
                    // SelectedKeyPage is 1-based, so page 1 gives index 0 and no page offset.
                    int index = stateService.SelectedKeyPage - 1;
                    // Only panels with Type 3 add to the page size, and the cast requires each of
                    // them to implement IHasKeys.
                    int allKeys = (combinedPanelExpansions.Where(x => x.Type == 3).Sum(x => ((IHasKeys)x).KeyCount)) + dynamicKeyCount;
                    int keyOffset = allKeys * index + dynamicKeyCount;
                    int keyOffsetL = allKeys * index;

                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "flex flex-row w-full h-[calc(100%_-_30px)]");
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "flex flex-col gap-1 grow");

                    // The intercom gets keyOffsetL, so its keys start at the page base. Every
                    // other panel, above or below, gets the running keyOffset, which starts after
                    // the intercom's keys.
                    foreach (var keyDevice in combinedPanelExpansions)
                    {
                        if (keyDevice is Shared.Dtos.Intercom)
                        {
                            builder.OpenComponent<GpiKeysPanel>(4);
                            builder.AddComponentParameter(5, "Device", keyDevice);
                            builder.AddComponentParameter(6, "KeyDevice", Intercom);
                            builder.AddComponentParameter(7, "KeyOffset", keyOffsetL);
                            builder.CloseComponent();
                        }
                        else
                        {
                            builder.OpenComponent<GpiKeysPanel>(8);
                            builder.AddComponentParameter(9, "Device", keyDevice);
                            builder.AddComponentParameter(10, "KeyDevice", Intercom);
                            builder.AddComponentParameter(11, "KeyOffset", keyOffset);
                            builder.CloseComponent();

                            // In this branch keyDevice is never the intercom, so the panel's own
                            // KeyCount is added. A panel without IHasKeys leaves the offset
                            // unchanged for the next one.
                            if (keyDevice is IHasKeys panel)
                            {
                                keyOffset += (keyDevice is Shared.Dtos.Intercom) ? keyCount : panel.KeyCount;
                            }
                        }
                    }

                    builder.OpenComponent<GpiFixedKeysPanel>(12);
                    builder.AddComponentParameter(13, "Device", Intercom);
                    builder.CloseComponent();

                    builder.CloseElement();

                    // The Delete button appears only while a GPI function is selected.
                    if (stateService.SelectedGpiKey != null)
                    {
                        builder.OpenComponent<ContextButtons>(14);
                        builder.AddComponentParameter(15, "Data", stateService.SelectedGpiKey);
                        builder.AddComponentParameter(16, "GlobalButtons", globalButtons);
                        builder.CloseComponent();
                    }

                    builder.CloseElement();
                }
            }
        }

        public void OnClick(GpiFunction key)
        {
            SelectedItem = key;
        }

        private void DeleteKey()
        {
            if (stateService.SelectedGpiKey != null)
            {
                // Deletion is offered only when the intercom is an Intercom DTO; for other devices
                // the button does nothing.
                if (Intercom is Shared.Dtos.Intercom)
                {
                    // The localized confirm text has its {i} placeholder replaced by the
                    // lowercased localized word for key. The callback runs only after confirmation
                    // and reads SelectedGpiKey at that moment. The selection is cleared after the
                    // remove command is awaited.
                    dialogService.ShowAreYouSure(localizer[Resource.areyousuredelete].Value.Replace("{i}", localizer[Resource.key].Value.ToLower()), async () =>
                    {
                        await apiService.SendCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.GpiFunction(ApiCommand.Create(), stateService.SelectedGpiKey.Id)));

                        stateService.SelectedGpiKey = null;
                    });
                }

            }
        }

        /// <summary>
        /// Unsubscribing stops the state service from holding this component and calling
        /// StateHasChanged after it is removed.
        /// </summary>
        public void Dispose()
        {
            stateService.StateChange -= StateHasChanged;
            stateService.SelectedGpiKeyChanged -= StateHasChanged;
        }
    }
}
