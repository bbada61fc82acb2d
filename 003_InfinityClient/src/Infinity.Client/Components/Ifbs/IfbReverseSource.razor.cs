/*
 * Shows the IFB's reverse source as one slot inside its own drop zone. The drop handler checks
 * adopt permission on IFBs, then sends a command that adopts the dropped source into this IFB's
 * ReverseSource field. The slot shows the source resolved from the ReverseSource id in the
 * selected scene, or a placeholder when the id is empty. A left click replaces the shared
 * StateService.SelectedIfbDevice selection and tags it "reverse". A subscription to selection
 * changes, made in OnInitialized and removed in Dispose, keeps the highlight in step with
 * selections made elsewhere.
 */
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Infinity.Client.Components.Ifbs;
public class IfbReverseSource : ComponentBase, IDisposable
{
    [Inject] private UserService userService { get; set; }
    [Inject] private DialogService dialogService { get; set; }
    [Inject] private ApiService apiService { get; set; }
    [Inject] private DragDropService dragDropService { get; set; }
    [Inject] private StateService stateService { get; set; }
    [Inject] private DataService dataService { get; set; }

    [Parameter] public IDataObject Data { get; set; }
     [Parameter] public Action OnUpdate { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var ifb = (Shared.Dtos.Ifb)Data;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-row gap-1 p-1");
        // Without an IFB only the outer wrapper is rendered, with no drop zone, so nothing can be
        // dropped.
        if (Data != null && ifb != null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "dropzone", "candrop");
            // The drop zone wraps both the resolved source and the placeholder, so a source can be
            // dropped whether or not one is already set.
            builder.AddAttribute(4, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnDropReverseSource));
            if (!string.IsNullOrEmpty(ifb.ReverseSource))
            {
                // The lookup is by id within the selected scene. If no source matches, the drop
                // zone stays empty, with no placeholder to click.
                var targetSource = dataService.Data.Sources.GetSource(ifb.ReverseSource, stateService.SelectedScene?.Id);
                if (targetSource != null)
                {
                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick(targetSource, e)));
                    builder.OpenComponent<DtoVisualizer>(7);
                    builder.AddComponentParameter(8, "Data", (IDataObject)targetSource);
                    builder.AddComponentParameter(9, "Parent", Data);
                    builder.AddComponentParameter(10, "MetaTags", "ReverseSource");
                    // Reference comparison through object: the slot is highlighted only when the
                    // first selected item is this exact source instance.
                    builder.AddComponentParameter(11, "IsSelected", (object)stateService.SelectedIfbDevice?.FirstOrDefault() == targetSource);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick(null, e)));
                builder.OpenComponent<DtoVisualizer>(14);
                builder.AddComponentParameter(15, "Data", (IDataObject)null);
                builder.AddComponentParameter(16, "Parent", Data);
                builder.AddComponentParameter(17, "IsSelected", false);
                builder.AddComponentParameter(18, "MetaTags", "ReverseSource");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    void Update()
    {
        StateHasChanged();
        OnUpdate?.Invoke();
    }

    public void Dispose()
    {
        // Pairs with the subscription in OnInitialized; leaving it would keep the disposed
        // component attached to the StateService event.
        stateService.SelectedIfbDeviceChanged -= StateHasChanged;
    }
    protected override void OnInitialized()
    {
        stateService.SelectedIfbDeviceChanged += StateHasChanged;
        base.OnInitialized();
    }
    /// <summary>
    /// Acts only on Button 0. An existing selection list is cleared and refilled in place, while a
    /// null list is created only for a non-null context. The meta tag becomes "reverse" even when
    /// the placeholder clears the selection.
    /// </summary>
    public void OnClick(IDataObject context, MouseEventArgs e)
    {
        if (e.Button == 0)
        {
            if(stateService.SelectedIfbDevice != null)
            {
                stateService.SelectedIfbDevice.Clear();
                if (context != null)
                {
                    stateService.SelectedIfbDevice.Add(context);
                }
            } else
            {

                if (context != null)
                {
                    stateService.SelectedIfbDevice = [context];
                }
            }
            stateService.SelectedIfbDeviceMeta = "reverse";
            Update();
        }
    }
        private async Task OnDropReverseSource(DragEventArgs e)
    {
        // Handled is called before the permission check, so it runs for every drop, including
        // refused ones.
        dragDropService.Handled();
        if (userService.CheckAccess(CommandStrings.Ifb, CommandOperators.Adopt))
        {
            if (Data != null)
            {
                // Dragged items that are not a Source are ignored without any message. A Source
                // with an empty id shows the message box instead of sending.
                if (dragDropService.DraggedItem is Source newDevice)
                {
                    if (newDevice != null && !string.IsNullOrEmpty(newDevice.Id))
                    {
                        // The command names this IFB by Data.Id and adopts the source by id into
                        // the ReverseSource field. This handler does not re-render or call
                        // OnUpdate afterwards.
                        await apiService.SendCommandAsync(ApiCommandHelpers.Ifb(ApiCommand.Create(), Data.Id).Adopt("ReverseSource", newDevice.Id));
                    }
                    else
                    {
                        dialogService.ShowMessageBox("Drag drop", "Only sources can be dropped here");
                    }

                }
            }
        }
        else
        {
            dialogService.ShowMessageBox("Drag drop", "You don't have permission to edit ifbs");
        }
    }
     private void ClearSelected()
    {
        stateService.SelectedIfbDevice?.Clear();
    }
}
