/*
 * Builds the right half of the dashboard as two stacked panels, each a TabControl with its own
 * search box passed in as TabBoxItem. The upper panel pages through inputs, outputs, GPI and GPO
 * ports, and its selected tab and search text live in StateService, so they outlast this component
 * and can be set from elsewhere. The lower panel pages through groups, IFBs and party lines and
 * binds its search box to a separate criteria field. The component subscribes to StateService's
 * tab-change event on initialization, unsubscribes on disposal, and re-renders whenever the shared
 * selection moves.
 */
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.DashboardLayout
{
    public class DashboardLayoutRight : ComponentBase, IDisposable
    {
        private string SearchCriteria { get; set; } = default!;

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; } = default!;

        [Inject]
        private DragDropService dragDropService { get; set; } = default!;

        [Inject]
        private StateService stateService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-col w-[50%] h-full");

            // Upper half: inputs, outputs and ports.
            builder.OpenElement(2, "div");
            // Each panel takes half the height of the column; the upper one has a half-pixel
            // bottom margin and the lower one a matching top margin.
            builder.AddAttribute(3, "class", "rounded-bl-md rounded-tl-md mb-[0.5px] bg-dashboard-background p-1 h-[50%]");
            builder.OpenComponent<TabControl>(4);
            // The selected tab is read from StateService on every render rather than held locally,
            // so a change made through the service shows up on the next render.
            builder.AddComponentParameter(5, "SelectedTab", stateService.SelectedTopRightTab);
            // The callback is created with this component as receiver, so invoking it writes the
            // new tab name into StateService and then re-renders this component.
            builder.AddComponentParameter(6, "SelectedTabChanged",
                EventCallback.Factory.Create<string>(this, value => stateService.SelectedTopRightTab = value));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<TabPage>(8);
                // All four upper pages carry the same TabName, while the lower pages set none.
                tabs.AddComponentParameter(9, "TabName", "right");
                tabs.AddComponentParameter(10, "Title", localizer[Resource.inputs].Value);
                // Only the inputs page passes a command string to its TabPage.
                tabs.AddComponentParameter(11, "CommandString", CommandStrings.Source);
                tabs.AddAttribute(12, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenComponent<Sources.Sources>(13);
                    page.CloseComponent();
                }));
                tabs.CloseComponent();
                tabs.AddMarkupContent(14, "\n                ");
                tabs.OpenComponent<TabPage>(15);
                tabs.AddComponentParameter(16, "TabName", "right");
                tabs.AddComponentParameter(17, "Title", localizer[Resource.outputs].Value);
                tabs.AddAttribute(18, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenComponent<Destinations.Destinations>(19);
                    page.CloseComponent();
                }));
                tabs.CloseComponent();
                tabs.AddMarkupContent(20, "\n                ");
                tabs.OpenComponent<TabPage>(21);
                tabs.AddComponentParameter(22, "TabName", "right");
                tabs.AddComponentParameter(23, "Title", localizer[Resource.gpi].Value);
                tabs.AddAttribute(24, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenComponent<GpiPorts.GpiPorts>(25);
                    page.CloseComponent();
                }));
                tabs.CloseComponent();
                tabs.AddMarkupContent(26, "\n                ");
                tabs.OpenComponent<TabPage>(27);
                tabs.AddComponentParameter(28, "TabName", "right");
                tabs.AddComponentParameter(29, "Title", localizer[Resource.gpo].Value);
                tabs.AddAttribute(30, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenComponent<GpoPorts.GpoPorts>(31);
                    page.CloseComponent();
                }));
                tabs.CloseComponent();
            }));
            // TabBoxItem hands the TabControl a fragment holding the upper panel's search input.
            builder.AddAttribute(32, "TabBoxItem", (RenderFragment)(box =>
            {
                box.OpenElement(33, "div");
                box.AddAttribute(34, "class", "flex flex-row");
                box.OpenElement(35, "input");
                box.AddAttribute(36, "class", "bg-dashboard-search-background w-[200px]");
                box.AddAttribute(37, "placeholder", localizer[Resource.search].Value);
                // The input is bound two ways to SourceSearchCriteria. Its value is formatted from
                // the service on each render, and each oninput event writes the typed text back.
                // SetUpdatesAttributeName marks value as the attribute the event changes, so the
                // renderer keeps the element's value in step with the service.
                box.AddAttribute(38, "value", BindConverter.FormatValue(stateService.SourceSearchCriteria));
                box.AddAttribute(39, "oninput", EventCallback.Factory.CreateBinder(this,
                    value => stateService.SourceSearchCriteria = value, stateService.SourceSearchCriteria));
                box.SetUpdatesAttributeName("value");
                box.CloseElement();
                box.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(40, "\n\n    ");

            // Lower half: groups, IFBs and party lines.
            builder.OpenElement(41, "div");
            // data-id is added as a bare attribute with no value.
            builder.AddAttribute(42, "data-id");
            builder.AddAttribute(43, "class", "rounded-tl-md mt-[0.5px] bg-dashboard-background p-1 h-[50%] align-bottom");
            // Unlike the upper panel, this TabControl gets no SelectedTab binding, so its choice
            // of page is not kept in StateService.
            builder.OpenComponent<TabControl>(44);
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<TabPage>(46);
                tabs.AddComponentParameter(47, "Title", localizer[Resource.groups].Value);
                tabs.AddAttribute(48, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenComponent<Groups.Groups>(49);
                    page.CloseComponent();
                }));
                tabs.CloseComponent();
                tabs.AddMarkupContent(50, "\n                ");
                tabs.OpenComponent<TabPage>(51);
                tabs.AddComponentParameter(52, "Title", localizer[Resource.ifbs].Value);
                tabs.AddAttribute(53, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenComponent<Ifbs.Ifbs>(54);
                    page.CloseComponent();
                }));
                tabs.CloseComponent();
                tabs.AddMarkupContent(55, "\n                ");
                tabs.OpenComponent<TabPage>(56);
                tabs.AddComponentParameter(57, "Title", localizer[Resource.partylines].Value);
                tabs.AddAttribute(58, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenComponent<PartyLines.PartyLines>(59);
                    page.CloseComponent();
                }));
                tabs.CloseComponent();
            }));
            builder.AddAttribute(60, "TabBoxItem", (RenderFragment)(box =>
            {
                box.OpenElement(61, "div");
                box.AddAttribute(62, "class", "flex flex-row");
                box.OpenElement(63, "input");
                box.AddAttribute(64, "class", "bg-dashboard-search-background w-[200px]");
                box.AddAttribute(65, "placeholder", localizer[Resource.search].Value);
                // This box uses the same binding pattern as the upper search box, but against
                // CuSearchCriteria, so the two panels filter independently.
                box.AddAttribute(66, "value", BindConverter.FormatValue(stateService.CuSearchCriteria));
                box.AddAttribute(67, "oninput", EventCallback.Factory.CreateBinder(this,
                    value => stateService.CuSearchCriteria = value, stateService.CuSearchCriteria));
                box.SetUpdatesAttributeName("value");
                box.CloseElement();
                box.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// StateHasChanged is used directly as the handler, so any change of the upper tab through
        /// the service repaints this component, even when the change came from another component.
        /// </summary>
        protected override void OnInitialized()
        {
            stateService.SelectedTopRightTabChanged += StateHasChanged;
        }

        /// <summary>
        /// The handler must be removed because StateService holds a reference to this component's
        /// StateHasChanged; without this step the service could keep calling into a disposed
        /// component.
        /// </summary>
        public void Dispose()
        {
            stateService.SelectedTopRightTabChanged -= StateHasChanged;
        }
    }
}
