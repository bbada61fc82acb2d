/*
 * Shows the IFB's program source as a single slot inside a drag-and-drop target that accepts
 * sources. A dropped source is adopted into the selected IFB under the ProgramSource name, and
 * dragging it out releases it. The slot shows either the source resolved from the IFB's
 * ProgramSource id in the selected scene or, when that id is empty, an empty placeholder. A left
 * click replaces the shared StateService.SelectedIfbDevice selection and tags it "program". The
 * component subscribes to selection changes in OnInitialized and unsubscribes in Dispose, so its
 * highlight follows selections made by other components.
 */
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Infinity.Client.Components.Ifbs;
public class IfbProgramSources : ComponentBase, IDisposable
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
        // Data must be an Ifb or null; another IDataObject type throws here.
        var ifb = (Shared.Dtos.Ifb)Data;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-row gap-1 p-1");
        builder.OpenComponent<DragDropCommand>(2);
        builder.AddComponentParameter(3, "CommandString", CommandStrings.Ifb);
        builder.AddComponentParameter(4, "DropInCommandOperator", CommandOperators.Adopt);
        builder.AddComponentParameter(5, "DragOutCommandOperator", CommandOperators.Release);
        builder.AddComponentParameter(6, "AcceptableItemTypes", new List<CommandStrings> { CommandStrings.Source });
        builder.AddComponentParameter(7, "Parent", (IDataObject)stateService.SelectedIfb);
        builder.AddComponentParameter(8, "ItemNameOverride", "ProgramSource");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(childBuilder =>
        {
            if (Data != null && ifb != null)
            {
                if (!string.IsNullOrEmpty(ifb.ProgramSource))
                {
                    // The lookup matches the id within the selected scene. If no source matches,
                    // the slot renders nothing at all, not even the placeholder.
                    var targetSource = dataService.Data.Sources.GetSource(ifb.ProgramSource, stateService.SelectedScene?.Id);
                    if (targetSource != null)
                    {
                        childBuilder.OpenElement(10, "div");
                        childBuilder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick(targetSource, e)));
                        childBuilder.OpenComponent<DtoVisualizer>(12);
                        childBuilder.AddComponentParameter(13, "Data", (IDataObject)targetSource);
                        childBuilder.AddComponentParameter(14, "Parent", Data);
                        childBuilder.AddComponentParameter(15, "MetaTags", "ProgramSource");
                        // The cast to object makes this a reference comparison, so the slot is
                        // highlighted only when the first selected item is this same source
                        // instance.
                        childBuilder.AddComponentParameter(16, "IsSelected", (object)stateService.SelectedIfbDevice?.FirstOrDefault() == targetSource);
                        childBuilder.CloseComponent();
                        childBuilder.CloseElement();
                    }
                }
                else
                {
                    // An unset program source still gets a clickable placeholder, and clicking it
                    // clears the shared selection.
                    childBuilder.OpenElement(17, "div");
                    childBuilder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick(null, e)));
                    childBuilder.OpenComponent<DtoVisualizer>(19);
                    childBuilder.AddComponentParameter(20, "Data", (IDataObject)null);
                    childBuilder.AddComponentParameter(21, "Parent", Data);
                    childBuilder.AddComponentParameter(22, "IsSelected", false);
                    childBuilder.AddComponentParameter(23, "MetaTags", "ProgramSource");
                    childBuilder.CloseComponent();
                    childBuilder.CloseElement();
                }
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    void Update()
    {
        StateHasChanged();
        OnUpdate?.Invoke();
    }

    public void Dispose()
    {
        // This removes the handler added in OnInitialized; without it the StateService would keep
        // calling StateHasChanged on a disposed component.
        stateService.SelectedIfbDeviceChanged -= StateHasChanged;
    }
    protected override void OnInitialized()
    {
        stateService.SelectedIfbDeviceChanged += StateHasChanged;
        base.OnInitialized();
    }
    /// <summary>
    /// Only Button 0, the primary button, acts. An existing list is cleared and refilled in place,
    /// so every holder of that same list instance sees the change. A null list is replaced only
    /// when there is something to select. A placeholder click with a null context therefore empties
    /// the selection, and the meta tag is still set to "program".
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
            stateService.SelectedIfbDeviceMeta = "program";
            // Re-renders this slot, then notifies the parent.
            Update();
        }
    }
    private void ClearSelected()
    {
        stateService.SelectedIfbDevice?.Clear();
    }
}
