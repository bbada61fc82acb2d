/*
 * Draws a tab strip for key pages 1 to 3 and keeps the current page in the shared StateService
 * instead of in the component. Clicking an unselected tab writes SelectedKeyPage. The component
 * re-renders whenever the service raises SelectedKeyPageChanged. It subscribes to that event in
 * OnInitialized and unsubscribes in Dispose.
 */
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Devices.DeviceKeys;

public class KeyPages : ComponentBase, IDisposable
{
    private List<int> PageNumbers { get; set; } = [1, 2, 3];
    private int? SelectedPage { get; set; } = 1;

    [Inject] private StateService stateService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-row p-1 bg-dashboard-area-titlebar cursor-pointer");
        foreach (int pageNumber in PageNumbers)
        {
            // The selected tab gets no onclick handler, so clicking the current page does nothing.
            // Its branch uses sequence numbers 2 to 5, separate from 6 to 10, so a tab that
            // changes state is diffed as a different frame.
            if (stateService.SelectedKeyPage == pageNumber)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "border-b border-dashboard-text w-[30px] text-center");
                builder.OpenElement(4, "p");
                builder.AddContent(5, pageNumber);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "border-b border-dashboard-item w-[30px] text-center");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick(pageNumber)));
                builder.OpenElement(9, "p");
                builder.AddContent(10, pageNumber);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Any component that changes the page through the service causes this strip to redraw its
        // highlight.
        stateService.SelectedKeyPageChanged += StateHasChanged;
        base.OnInitialized();
    }

    public void Dispose()
    {
        // Removing the handler stops the service from calling StateHasChanged on a component that
        // is no longer rendered.
        stateService.SelectedKeyPageChanged -= StateHasChanged;
    }

    private void OnClick(int pageNumber)
    {
        stateService.SelectedKeyPage = pageNumber;
    }

}
