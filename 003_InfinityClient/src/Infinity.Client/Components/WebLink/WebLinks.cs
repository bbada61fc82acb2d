/*
 * Lists every web link from DataService in a virtual list beside a panel of context buttons, and
 * passes the selected item back to the parent through SelectedItemChanged. OnInitialized
 * subscribes to DataService.StateChange and builds the buttons. The global Add button opens
 * AddWebLinkDialog, and the Delete button for WebLink DTOs asks for confirmation and then sends a
 * remove command. Dispose removes the subscription, so the two must stay paired.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace Infinity.Client.Components.WebLink
{
    public class WebLinks : ComponentBase, IDisposable
    {
        [Parameter]
        public IDataObject SelectedItem { get; set; }
        [Inject] private ApiService apiService { get; set; }
        [Inject] private DataService dataService { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        private string SearchCriteria { get; set; }
        [Parameter] public EventCallback<IDataObject> SelectedItemChanged { get; set; }
        /// <summary>
        /// Selection path from VirtualList: the item is stored locally first so this component's
        /// ContextButtons see it, and then the parent is notified and may pass it back in as the
        /// parameter.
        /// </summary>
        private async Task OnSelectedSceneChanged(IDataObject item)
        {
            SelectedItem = item;
            await SelectedItemChanged.InvokeAsync(SelectedItem);
        }

        private List<ContextButton> globalButtons;
        /// <summary>
        /// Buttons keyed by DTO type, handed to ContextButtons together with the selected item.
        /// Only the WebLink DTO type has an entry.
        /// </summary>
        private Dictionary<Type, List<ContextButton>> contextButtons;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "flex flex-col flex-1");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "flex flex-row");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "flex flex-row flex-auto");
            __builder.OpenComponent<FlowList>(6);
            __builder.AddAttribute(7, "ChildContent", (RenderFragment)((__builder2) =>
            {
                // While DataService has no data, the FlowList stays empty. Each render reads
                // WebLinks again, so a StateChange after loading fills the list.
                if (dataService.Data is not null)
                {
                    WebLinkList webLinks = dataService.Data.WebLinks;
                    __builder2.OpenComponent<VirtualList>(8);
                    // WebLinkList is cast to IEnumerable<IDataObject>, and this cast throws at
                    // render time if the list type does not implement it.
                    __builder2.AddComponentParameter(9, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IEnumerable<IDataObject>>((IEnumerable<IDataObject>)webLinks));
                    __builder2.AddComponentParameter(10, "SelectedItem", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IDataObject>(SelectedItem));
                    __builder2.AddComponentParameter(11, "SelectedItemChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<IDataObject>>(EventCallback.Factory.Create<IDataObject>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, OnSelectedSceneChanged, SelectedItem))));
                    __builder2.CloseComponent();
                }
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\n        ");
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "p-1");
            __builder.OpenComponent<ContextButtons>(15);
            __builder.AddComponentParameter(16, "Data", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IDataObject>(SelectedItem));
            __builder.AddComponentParameter(17, "Buttons", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Dictionary<Type, List<ContextButton>>>(contextButtons));
            __builder.AddComponentParameter(18, "GlobalButtons", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<ContextButton>>(globalButtons));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        public void Dispose()
        {
            // Removes the same method group added in OnInitialized, so DataService stops calling
            // StateHasChanged on a disposed component.
            dataService.StateChange -= StateHasChanged;
        }
        protected override void OnInitialized()
        {
            // Re-renders this list whenever DataService raises StateChange.
            dataService.StateChange += StateHasChanged;
            // The Add button ignores its argument and opens an empty AddWebLinkDialog through
            // DialogService.
            globalButtons = new List<ContextButton>()
            {
                new ContextButton { Text = "Add", DataId = "WebLinkAdvertAdd", Action = (x) => { dialogService.ShowDialog(typeof(AddWebLinkDialog)); } },
            };
            contextButtons = new Dictionary<Type, List<ContextButton>>
            {
                {
                    typeof(Shared.Dtos.WebLink), new List<ContextButton>
                    {
                        new ContextButton { Text = "Delete", DataId = "WebLinkDelete", Colour = "dashboard-button-cancel", Action = (x) =>
                        {
                            // SelectedItem is read when Delete is clicked and again when the
                            // confirmation runs, so the Id removed belongs to the item selected at
                            // confirmation time.
                            if (SelectedItem is not null)
                            {
                                dialogService.ShowAreYouSure("Are you sure you want to delete this web link?",
                                    async () =>
                                    {
                                        // Sends the remove command for the selected Id. The
                                        // confirmation dialog closes only after the awaited send
                                        // returns.
                                        await apiService.SendCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.WebLink(ApiCommand.Create(), SelectedItem.Id)));
                                        dialogService.CloseTopDialog();
                                    },
                                    () =>
                                    {
                                        // Declining just closes the confirmation and leaves the
                                        // item in place.
                                        dialogService.CloseTopDialog();
                                    }
                                    );
                            }
                        } }
                    }
                }
        };
        }
    }
}
