/*
 * Renders a titled panel that lists expansion panels, with a search box and click-to-select. Each
 * input event in the box writes the text to SearchCriteria, which re-renders the component and
 * narrows the list to items whose name contains that text. A primary-button click stores the item
 * in SelectedItem, and the next render marks that item as selected in its DtoVisualizer.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Infinity.Client.ResourceFiles;
namespace Infinity.Client.Components.Devices
{
    public partial class Expansions : ComponentBase
    {
        [Parameter]
        public List<Shared.Dtos.ExpansionPanel> Data { get; set; }

        /// <summary>
        /// Holds the last item clicked with the primary button; it is null until then, so no item
        /// is marked selected.
        /// </summary>
        public IDataObject SelectedItem { get; set; } = null;

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; } = null!;

        [Inject]
        StateService stateService { get; set; }

        string SearchCriteria { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-col flex-1");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "bg-dashboard-area-titlebar h-[30px] pl-1 rounded-tr-md flex flex-row");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "flex grow");
            builder.AddContent(6, (string)localizer[Resource.expansions]);
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "flex flex-row items-center p-1");
            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "class", "bg-dashboard-search-background w-[200px]");
            builder.AddAttribute(12, "placeholder", (string)localizer[Resource.search]);
            builder.AddAttribute(13, "value", BindConverter.FormatValue(SearchCriteria));
            // The binder writes each keystroke into SearchCriteria. Because the callback's
            // receiver is this component, Blazor re-renders it afterwards and the filter below
            // runs on the new text.
            builder.AddAttribute(14, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchCriteria = value, SearchCriteria));
            // Tells the renderer that the oninput event keeps the element's value in step, so a
            // render does not overwrite the user's typing with an older value.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "flex flex-row w-full");
            builder.OpenComponent<FlowList>(18);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(listBuilder =>
            {
                // With no Data the FlowList renders empty.
                if (Data != null)
                {
                    // An empty search shows every item. Otherwise an item needs a non-empty Name
                    // that contains the text, ignoring case, so "pan" matches "Expansion Panel 2"
                    // while an unnamed item is hidden.
                    foreach (var expansion in Data.Where(x => string.IsNullOrEmpty(SearchCriteria) || (!string.IsNullOrEmpty(x.Name) && x.Name.Contains(SearchCriteria, StringComparison.InvariantCultureIgnoreCase))))
                    {
                        listBuilder.OpenElement(20, "div");
                        listBuilder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick(expansion, e)));
                        listBuilder.OpenComponent<DtoVisualizer>(22);
                        listBuilder.AddComponentParameter(23, "Data", (IDataObject)expansion);
                        listBuilder.AddComponentParameter(24, "IsSelected", SelectedItem == expansion);
                        listBuilder.CloseComponent();
                        listBuilder.CloseElement();
                    }
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        public void OnClick(IDataObject context, MouseEventArgs e)
        {
            // Only the main button (0) selects; other buttons leave the selection unchanged.
            if (e.Button == 0)
                SelectedItem = context;
        }
    }
}
