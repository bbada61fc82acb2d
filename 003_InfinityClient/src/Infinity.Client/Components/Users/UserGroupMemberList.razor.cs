/*
 * Wraps a multi-select VirtualList that shows Items, optionally narrowed by a name search. Each
 * render rebuilds filteredItems from Items and SearchCriteria and passes the result to the list.
 * Selection, single-item and double-click events from the list are stored in this component's own
 * parameters, where needed, and then forwarded to the matching parent callbacks. The multi-select
 * mode flag is bound both ways with the list but is kept only inside this component.
 */
using Infinity.Shared.Dtos;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Users
{
    public class UserGroupMemberList : ComponentBase
    {
        [Parameter]
        public IEnumerable<IDataObject>? Items { get; set; }

        [Parameter]
        public IDataObject? SelectedItem { get; set; }

        [Parameter]
        public EventCallback<IDataObject> SelectedItemChanged { get; set; }

        [Parameter]
        public string SearchCriteria { get; set; }

        [Parameter]
        public List<IDataObject>? SelectedItems { get; set; }

        [Parameter]
        public EventCallback<List<IDataObject>> SelectedItemsChanged { get; set; }

        [Parameter]
        public EventCallback<IDataObject> ItemDoubleClicked { get; set; }

        [Parameter]
        public bool IsMultiSelect { get; set; } = false;

        /// <summary>
        /// Recomputed on every render that has Items. It starts empty and keeps its last value when
        /// Items becomes null.
        /// </summary>
        private IEnumerable<IDataObject> filteredItems = Array.Empty<IDataObject>();

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // A null Items renders nothing.
            if (Items is not null)
            {
                if (!string.IsNullOrEmpty(SearchCriteria))
                {
                    // An active search keeps only INamed items whose non-empty Name contains the
                    // criteria, ignoring case; for example, "adm" matches "Admins". Items that are
                    // not INamed are dropped while a search is active. ToList evaluates the filter
                    // once per render.
                    filteredItems = Items.Where(x =>
                        x is INamed named &&
                        !string.IsNullOrEmpty(named.Name) &&
                        named.Name.Contains(SearchCriteria, StringComparison.OrdinalIgnoreCase)
                    ).ToList();
                }
                else
                {
                    // With no search, the incoming sequence is passed through as is, without
                    // copying.
                    filteredItems = Items;
                }

                __builder.OpenComponent<VirtualList>(0);
                // MultiSelect is fixed to true, while the IsMultiSelect flag drives
                // MultiItemsSelected.
                __builder.AddComponentParameter(1, "MultiSelect", (bool)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true)));
                __builder.AddComponentParameter(2, "Items", (IEnumerable<IDataObject>)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IEnumerable<IDataObject>>(filteredItems)));
                __builder.AddComponentParameter(3, "SelectedItemsChanged", (EventCallback<List<IDataObject>>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Collections.Generic.List<Infinity.Shared.Dtos.IDataObject>>(this, OnSelectedItemsChanged)));
                __builder.AddComponentParameter(4, "SelectedItemChanged", (EventCallback<IDataObject>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Infinity.Shared.Dtos.IDataObject>(this, OnSelectedItemChanged)));
                __builder.AddComponentParameter(5, "ItemDoubleClicked", (EventCallback<IDataObject>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Infinity.Shared.Dtos.IDataObject>(this, OnItemDoubleClicked)));
                __builder.AddComponentParameter(6, "MultiItemsSelected", (bool)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(IsMultiSelect)));
                // A change from the list updates IsMultiSelect only here; a parent that passes
                // IsMultiSelect overwrites it on its next render.
                __builder.AddComponentParameter(7, "MultiItemsSelectedChanged", (EventCallback<bool>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => IsMultiSelect = __value, IsMultiSelect))));
                __builder.AddComponentParameter(8, "SelectedItems", (List<IDataObject>?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<IDataObject>?>(SelectedItems)));
                __builder.CloseComponent();
            }
        }

        /// <summary>
        /// The local value is set before the parent is notified, so this component's own state
        /// already matches when the callback runs.
        /// </summary>
        private async Task OnSelectedItemChanged(IDataObject? item)
        {
            SelectedItem = item;
            await SelectedItemChanged.InvokeAsync(item);
        }

        /// <summary>
        /// The new list is stored, including null, and the same instance is forwarded to the
        /// parent.
        /// </summary>
        private async Task OnSelectedItemsChanged(List<IDataObject>? items)
        {
            SelectedItems = items;
            await SelectedItemsChanged.InvokeAsync(items);
        }

        /// <summary>
        /// Only forwards the event; no local state changes.
        /// </summary>
        private async Task OnItemDoubleClicked(IDataObject item)
        {
            await ItemDoubleClicked.InvokeAsync(item);
        }
    }
}
