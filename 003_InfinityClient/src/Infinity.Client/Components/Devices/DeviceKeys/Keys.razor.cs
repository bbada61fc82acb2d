/*
 * Shows one intercom's keys, page by page, split across its own panel and its expansion panels,
 * with Edit and Delete buttons for the selected key. OnParametersSet puts the panels in display
 * order. BuildRenderTree gives each KeysPanel the index of its first key on the current page.
 * Selection, page and commands go through StateService, DialogService and ApiService. The
 * component redraws on StateChange and SelectedKeyChanged.
 */
using System.ComponentModel.DataAnnotations;
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Devices.DeviceKeys;

public class Keys : ComponentBase, IDisposable
{
    [Parameter] public int TabIndex { get; set; }
    [Inject] private IStringLocalizer<Resource> localizer { get; set; }
    [Inject] private ApiService apiService { get; set; }
    [Inject] private DialogService dialogService { get; set; }
    [Inject] private StateService stateService { get; set; }
    [Inject] private DataService dataService { get; set; }
    [Inject] private DeviceLayoutService deviceLayoutService { get; set; }
    /// <summary>
    /// Rebuilt on every parameter set in display order: panels placed above, then the intercom
    /// itself, then panels below.
    /// </summary>
    private List<IDevice> combinedPanelExpansions = new();
    private List<ContextButton>? globalButtons;
    private ContextButton? editButton;

    [Parameter] public IDevice Intercom { set; get; }
    private Dictionary<Type, List<ContextButton>> contextButtons { get; set; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Intercom is IHasKeys keyDevice)
        {
            // The reply key is left out of the intercom's own key count.
            int ownKeyCount = keyDevice.KeyCount - (keyDevice.HasReplyKey ? 1 : 0);
            int pageIndex = stateService.SelectedKeyPage - 1;
            int keysPerPage = combinedPanelExpansions
                .Where(x => x.Type == 3)
                .Sum(x => ((IHasKeys)x).KeyCount) + ownKeyCount;
            // Worked example: an intercom with 13 keys and a reply key has 12 own keys. With two
            // Type 3 panels of 16 keys, a page holds 44 keys. On page 2 the intercom starts at 44,
            // the first expansion at 56 and the next at 72.
            int expansionOffset = keysPerPage * pageIndex + ownKeyCount;
            int intercomOffset = keysPerPage * pageIndex;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-row w-full h-[calc(100%_-_30px)]");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-col gap-1 grow");
            foreach (IDevice panel in combinedPanelExpansions)
            {
                // The full namespace is needed because the Intercom property hides the type of the
                // same name inside this class.
                if (panel is Shared.Dtos.Intercom)
                {
                    builder.OpenComponent<KeysPanel>(4);
                    builder.AddComponentParameter(5, "Device", panel);
                    // Every panel, expansions included, gets the intercom as KeyDevice, so keys
                    // come from that one device and only the offset differs.
                    builder.AddComponentParameter(6, "KeyDevice", Intercom);
                    builder.AddComponentParameter(7, "KeyOffset", intercomOffset);
                    builder.AddComponentParameter(8, "OnDoubleClick", new Action<Shared.Dtos.Key>(OnKeyDoubleClick));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<KeysPanel>(9);
                    builder.AddComponentParameter(10, "Device", panel);
                    builder.AddComponentParameter(11, "KeyDevice", Intercom);
                    builder.AddComponentParameter(12, "KeyOffset", expansionOffset);
                    builder.AddComponentParameter(13, "OnDoubleClick", new Action<Shared.Dtos.Key>(OnKeyDoubleClick));
                    builder.CloseComponent();
                    if (panel is IHasKeys panelKeys)
                    {
                        // Expansions take consecutive ranges in list order, so a panel placed
                        // above the intercom still starts after the intercom's own keys.
                        expansionOffset += panelKeys.KeyCount;
                    }
                }
            }
            builder.CloseElement();
            if (stateService.SelectedKey != null)
            {
                builder.OpenComponent<ContextButtons>(14);
                builder.AddComponentParameter(15, "Data", stateService.SelectedKey);
                builder.AddComponentParameter(16, "GlobalButtons", globalButtons);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }

    protected void OnKeyDoubleClick(Shared.Dtos.Key key)
    {
        // The Edit action ignores its argument, so the dialog opens for stateService.SelectedKey
        // rather than for the key passed in here.
        editButton?.Action?.Invoke(key);
    }

    protected override void OnParametersSet()
    {
        combinedPanelExpansions.Clear();
        // Only an Intercom DTO gets panels; any other device leaves the list empty, so no
        // KeysPanel is drawn.
        if (Intercom is Shared.Dtos.Intercom intDevice)
        {
            Shared.Dtos.Intercom liveIntercom = dataService.Data.Intercoms.GetIntercom(intDevice.Id);
            // A device with Meta set is shown alone, without looking up expansions.
            if (intDevice.Meta != null)
            {
                combinedPanelExpansions.Add(Intercom);
            }
            else if (liveIntercom != null)
            {
                // The expansions shown are those with a non-empty Id listed in the live intercom
                // from dataService, not in the parameter object.
                combinedPanelExpansions.AddRange(dataService.Data.ExpansionPanels
                    .Where(x => !string.IsNullOrEmpty(x.Id) && liveIntercom.ExpansionPanels.Contains(x.Id) && x.IsAbove));
                combinedPanelExpansions.Add(Intercom);
                combinedPanelExpansions.AddRange(dataService.Data.ExpansionPanels
                    .Where(x => !string.IsNullOrEmpty(x.Id) && liveIntercom.ExpansionPanels.Contains(x.Id) && !x.IsAbove));
            }
        }
        base.OnParametersSet();
    }

    public void OnClick(Shared.Dtos.Key key)
    {
        stateService.SelectedKey = key;
    }

    protected override void OnInitialized()
    {
        stateService.StateChange += StateHasChanged;
        stateService.SelectedKeyChanged += StateHasChanged;
        editButton = new ContextButton
        {
            Text = "Edit", DataId = "keysEdit", Action = (x) =>
            {
                // If the selection is not a Key, the as cast gives null and the dialog receives
                // null as its data.
                dialogService.ShowDialog(typeof(EditKeyDialog), "Data",
                    (stateService.SelectedKey as Shared.Dtos.Key)?.DeepCopyByJson());
            }
        };
        globalButtons = new List<ContextButton>()
        {
            editButton,
            new ContextButton { Text = "Delete", DataId = "keysDelete", Action = (x) => { DeleteKey(); }, Colour = "dashboard-button-cancel"}
        };
    }

    public void Dispose()
    {
        stateService.StateChange -= StateHasChanged;
        stateService.SelectedKeyChanged -= StateHasChanged;
    }

    private void DeleteKey()
    {
        if (stateService.SelectedKey != null)
        {
            if (stateService.SelectedKey is Shared.Dtos.Intercom key)
            {
                // The prompt is the localized delete text with "{i}" replaced by the lowercased
                // localized word for key.
                dialogService.ShowAreYouSure(localizer[Resource.areyousuredelete].Value
                        .Replace("{i}", localizer[Resource.key].Value.ToLower()), async () =>
                    {
                        // For an intercom selection, the command sets ProgramSource to null
                        // instead of removing anything.
                        await apiService.SendCommandAsync(ApiCommand.Create().Intercom(key.Id).Update().AddParameter("ProgramSource", null));
                        stateService.SelectedKey = null;

                    }, null);
            }
            else
            {
                dialogService.ShowAreYouSure(localizer[Resource.areyousuredelete].Value
                        .Replace("{i}", localizer[Resource.key].Value.ToLower()), async () =>
                    {
                        await apiService.SendCommandAsync(
                            ApiCommand.Create().Key(stateService.SelectedKey.Id).Remove());
                        // The selection is cleared only after the command completes; if the send
                        // throws, the selection stays.
                        stateService.SelectedKey = null;
                    }, null);
            }
        }
    }


}
