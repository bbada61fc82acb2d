/*
 * Renders a scrollable, virtualised grid of IDataObject items. Only the rows near the scroll
 * position are built, each item is placed absolutely inside a canvas div tall enough for every
 * row, and each is drawn by a DtoVisualizer. The viewport size comes from JS when OnBrowserResize
 * is invoked, and the scroll offset comes from JS on each scroll event; both feed the row range
 * chosen in BuildRenderTree. Clicks go through OnClick, which keeps SelectedItem, SelectedItems
 * and MultiItemsSelected consistent and raises the callbacks. A StateService subscription selects
 * a pending CurrentAddItemId once that item appears in Items.
 */
using Infinity.Client.Js;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Infinity.Client.Components
{
    public class VirtualList : ComponentBase, IDisposable
    {
        [Parameter]
        public string Class { get; set; } = "w-full h-full relative";

        [Parameter]
        public EventCallback<IDataObject> ItemDoubleClicked { get; set; }

        [Parameter]
        public EventCallback<ItemClickedEventArgs> ItemClicked { get; set; }

        [Parameter]
        public EventCallback<bool> MultiItemsSelectedChanged { get; set; }

        [Parameter]
        public EventCallback<List<IDataObject>> SelectedItemsChanged { get; set; }

        [Parameter]
        public EventCallback<IDataObject> SelectedItemChanged { get; set; }

        /// <summary>
        /// Can be used to manually trigger a virtual list re-render if 
        /// the items don't appear to be updating automatically.
        /// </summary>
        [Parameter]
        public Action OnUpdate { get; set; }

        [Parameter]
        public IEnumerable<IDataObject> Items { get; set; }

        [Parameter]
        public IDataObject SelectedItem { get; set; }

        [Parameter]
        public List<IDataObject> SelectedItems { get; set; }

        [Parameter]
        public bool MultiSelect { get; set; }

        [Parameter]
        public bool HideAccents { get; set; }

        [Parameter]
        public bool MultiItemsSelected { get; set; }

        /// <summary>
        /// How the css for each item should be determined.
        /// </summary>
        [Parameter]
        public Func<object, string> CssSelector { get; set; }

        [Parameter]
        public bool UseFlow { get; set; } = true;

        [Parameter]
        public IDataObject UseParent { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private IJSInProcessRuntime js { get; set; }

        /// <summary>
        /// Overwritten on every render that has bounds; the value 100 applies only before that.
        /// </summary>
        private int canvasHeight = 100;
        /// <summary>
        /// Rows rendered beyond each edge of the visible band; with 2, a viewport showing 6 rows
        /// builds up to 10.
        /// </summary>
        private int overScanRows = 2;
        /// <summary>
        /// Item box size and gaps in pixels; OnInitializedAsync derives the padded sizes (95 by 55)
        /// from them, and those drive all of the grid maths.
        /// </summary>
        private int itemWidth = 90;
        private int itemHeight = 50;
        private int itemPaddingX = 5;
        private int itemPaddingY = 5;
        /// <summary>
        /// Zero until OnInitializedAsync sets them. BuildRenderTree divides by them only once
        /// bounds exist, and bounds are read only after they are set.
        /// </summary>
        private int paddedItemWidth;
        private int paddedItemHeight;

        private int callCount = 0;
        /// <summary>
        /// Pixel scroll offset of the viewport, read through JS on each scroll event.
        /// </summary>
        private double viewPortScrollOffset = 0;
        /// <summary>
        /// Snapshot of Items taken in OnParametersSet; grid cells read items from it by index.
        /// </summary>
        private List<IDataObject> itemArray = [];

        public List<IDataObject> RenderedItems { get; set; } = [];

        private string id;

        private ElementReference viewPort { get; set; }
        private ElementReference canvas { get; set; }

        private BoundingClientRect viewPortBoundingClientRect;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Outer div
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", $"{(UseFlow ? "overflow-x-hidden overflow-y-auto " : "")} {Class}");
            __builder.AddAttribute(2, "onscroll", EventCallback.Factory.Create<EventArgs>(this, ViewPortOnScroll));
            __builder.AddElementReferenceCapture(3, __value => {
                viewPort = __value;
            }
            );
            
            // The grid is built only when Items and a viewport rectangle with positive width and
            // height exist; otherwise only the empty outer div is emitted.
            if (Items != null && viewPortBoundingClientRect != null && viewPortBoundingClientRect.Width > 0 && viewPortBoundingClientRect.Height > 0)
            {
                var totalItems = Items.Count();

                // Columns fill the width less 20 px, with a minimum of one. For example, a 500 px
                // viewport gives floor(480 / 95) = 5 columns.
                int numCols = (int)Math.Max(Math.Floor((viewPortBoundingClientRect.Width - 20) / paddedItemWidth), 1);
                int numRows = (int)Math.Max(Math.Ceiling(viewPortBoundingClientRect.Height / paddedItemHeight), 1);
                // Rows needed for every item, plus one. For example, 23 items in 5 columns gives
                // 23 / 5 + 1 = 5 rows, so the canvas is 5 × 55 = 275 px tall, and that height sets
                // the scroll range.
                int maxRow = (Items.Count() / numCols) + 1;
                canvasHeight = Math.Max(paddedItemHeight * maxRow, 0);

                // Without flow, all items go in a single horizontal row one item tall. maxRow
                // keeps its earlier value, but for fewer than 100000 items every row after row 0
                // stops at once, because its first index is past the item count.
                if (!UseFlow)
                {
                    numCols = 100000;
                    canvasHeight = itemHeight;
                }

                // Inner div (canvas) with a style that changes over time
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "w-full relative");
                __builder.AddAttribute(6, "style", $"height:{canvasHeight}px;");
                __builder.AddElementReferenceCapture(7, __value => {
                    canvas = __value;
                }
                );

                // All that is rendered will be for a virtual screen represented
                // by the bounds of the viewport
                int firstVisibleRow = Math.Max(0,(int)Math.Floor(viewPortScrollOffset / paddedItemHeight) - overScanRows);
                // Visible band plus overscan. At offset 600 and height 300, firstVisibleRow is
                // floor(600 / 55) − 2 = 8 and viewportRows is ceil(300 / 55) + 4 = 10, so rows 8
                // to 17 are built, capped by maxRow.
                int viewportRows = (int)Math.Ceiling(viewPortBoundingClientRect.Height / paddedItemHeight) + (overScanRows*2);
                int lastVisibleRow = Math.Min(maxRow, firstVisibleRow + viewportRows);

                for (var rowIndex = firstVisibleRow; rowIndex < lastVisibleRow; rowIndex++)
                {                    
                    for (var colIndex = 0; colIndex < numCols; colIndex++)
                    {
                        var displayIndex = rowIndex * numCols + colIndex;
                        // The last row can have fewer items than columns, so the row stops at the
                        // first index beyond itemArray.
                        if (displayIndex >= itemArray.Count)
                        {
                            break;
                        }

                        var item = itemArray[displayIndex];
                        // Top and left offsets are the row and column times the padded size, so
                        // each gap sits to the right of and below its item.
                        var paddedRowIndex = (rowIndex * paddedItemHeight);
                        var paddedColIndex = (colIndex * paddedItemWidth);
                        // An item shows as selected when it is SelectedItem or is contained in
                        // SelectedItems.
                        bool isSelected = SelectedItem == item || (SelectedItems?.Contains(item) ?? false);

                        // Without a CssSelector the cell gets an empty class.
                        string cssClasses = CssSelector?.Invoke(item) ?? string.Empty;

                        __builder.OpenElement(8, "div");
                        __builder.AddAttribute(9, "class", cssClasses);
                        __builder.AddAttribute(10, "style", $"position: absolute; top:{paddedRowIndex}px; left:{paddedColIndex}px; width:{itemWidth}; height:{itemHeight};");
                        // Handlers are created per cell, so each one captures its own item.
                        __builder.AddAttribute(11, "ondblclick", CreateDoubleClickHandler(item));
                        __builder.AddAttribute(12, "onclick", CreateClickHandler(item));

                        // There are two versions of the DtoVisualizer, one for when the Item is ICOloured,
                        // another for when it doesn't; this is because if we make the Foreground/BackgroundColour
                        // parameters null when rendered against a component that implements IColoured, but their
                        // value is calculated at runtime - it's more eco-friendly to just not build this tree
                        // at all rather than re-render every time something's scrolled just in case the colours
                        // have changed (which they never will).

                        if (item is IColoured coloured)
                        {
                            // The two branches use different sequence numbers (13–20 and 21–26),
                            // so the renderer treats them as separate components when an item's
                            // branch changes.
                            __builder.OpenComponent<DtoVisualizer>(13);
                            __builder.AddComponentParameter(14, "Parent", UseParent);
                            __builder.AddComponentParameter(15, "Data", (object)item);
                            __builder.AddComponentParameter(16, "IsSelected", isSelected);
                            __builder.AddComponentParameter(17, "HideAccents", HideAccents);
                            __builder.AddComponentParameter(18, "ForegroundColour", coloured.ForegroundColour);
                            __builder.AddComponentParameter(19, "BackgroundColour", coloured.BackgroundColour);
                            __builder.AddComponentParameter(20, "VirtualList", this);
                            __builder.CloseComponent();
                        }
                        else
                        {
                            __builder.OpenComponent<DtoVisualizer>(21);
                            __builder.AddComponentParameter(22, "Parent", UseParent);
                            __builder.AddComponentParameter(23, "Data", (object)item);
                            __builder.AddComponentParameter(24, "IsSelected", isSelected);
                            __builder.AddComponentParameter(25, "HideAccents", HideAccents);
                            __builder.AddComponentParameter(26, "VirtualList", this);
                            __builder.CloseComponent();
                        }

                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        private EventCallback<MouseEventArgs> CreateDoubleClickHandler(IDataObject item)
        {
            return EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnDoubleClick(item, e));
        }

        private EventCallback<MouseEventArgs> CreateClickHandler(IDataObject item)
        {
            return EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnClick(item, e));
        }

        /// <summary>
        /// Because the callback was created with this component as receiver, Blazor re-renders
        /// after this handler returns, and the new offset moves the row band straight away.
        /// </summary>
        private void ViewPortOnScroll(EventArgs e)
        {
            // Get the scroll offset from JS instead as using the onscroll event is so slow.

            viewPortScrollOffset = js.Invoke<double>("getScrollOffset", viewPort);
        }

        /// <summary>
        /// Reports SelectedItem as last set by OnClick, not the item argument.
        /// </summary>
        private async Task OnDoubleClick(IDataObject item, MouseEventArgs e)
        {
            await ItemDoubleClicked.InvokeAsync(SelectedItem);
        }

        protected override async Task OnInitializedAsync()
        {
            // The subscription is removed again in Dispose.
            stateService.StateChange += InternalStateChanged;

            // These must be set before any bounds are read, because BuildRenderTree divides by
            // them.
            paddedItemWidth = itemWidth + itemPaddingX;
            paddedItemHeight = itemHeight + itemPaddingY;

            id = Data.GenerateId();

            // Registers this instance with the JS resize listener so that it can call the
            // JSInvokable OnBrowserResize.
            var dotnetRef = DotNetObjectReference.Create(this);
            await js.InvokeVoidAsync("resizeListener.registerResizeCallback", dotnetRef);

            // Runs before the first render has captured viewPort. If the JS call throws, the
            // bounds stay null and no grid renders until they are read again.
            GetViewportBounds();
        }

        public void Dispose()
        {
            stateService.StateChange -= InternalStateChanged;
        }

        /// <summary>
        /// Acts only when an add is pending, that id is not already SelectedItem, and SelectedItems
        /// is non-null and lacks it. It then looks up the item in Items and clicks it.
        /// </summary>
        private async void InternalStateChanged()
        {
            if (!string.IsNullOrEmpty(stateService.CurrentAddItemId) && Items != null)
            {
                if (SelectedItem == null || SelectedItem?.Id != stateService.CurrentAddItemId)
                {
                    if (SelectedItems != null && !SelectedItems.Any(x => x != null && x.Id == stateService.CurrentAddItemId))
                    {
                        var item = Items.FirstOrDefault(x => {
                            if (x.Id == stateService.CurrentAddItemId)
                            {
                                // Scene members must also have a SceneId equal to the selected
                                // scene's id; other items match on id alone.
                                if (x is ISceneMember)
                                {
                                    var sceneMember = x as ISceneMember;
                                    return sceneMember != null && sceneMember.SceneId == stateService.SelectedScene?.Id;
                                }

                                return true;
                            }

                            return false;
                        });

                        if (item != null)
                        {
                            // Cleared before OnClick, so later state changes, including any raised
                            // during selection, do not select the item again.
                            stateService.CurrentAddItemId = null;
                            // A blank MouseEventArgs carries no Shift or Ctrl, so in multi-select
                            // mode this replaces the selection with this one item.
                            await OnClick(item, new MouseEventArgs());
                        }
                    }
                }
            }
        }

      

        protected override void OnParametersSet()
        {
            // If Items becomes null, the old snapshot stays, but nothing renders because
            // BuildRenderTree checks Items.
            if (Items != null)
            {
                itemArray = Items.ToList();
            }
            base.OnParametersSet();
        }

        /// <summary>
        /// Re-renders only when both the old and new bounds exist and the width or height changed.
        /// The first successful read after null bounds does not trigger a render here.
        /// </summary>
        [JSInvokable]
        public void OnBrowserResize()
        {
            var viewPortOldBoundingClientRect = viewPortBoundingClientRect;

            GetViewportBounds();

            if (viewPortBoundingClientRect != null && viewPortOldBoundingClientRect != null)
            {
                if (viewPortBoundingClientRect.Width != viewPortOldBoundingClientRect.Width ||
                    viewPortBoundingClientRect.Height != viewPortOldBoundingClientRect.Height)
                {
                    StateHasChanged();
                }
            }
        }

        

        /// <summary>
        /// In multi-select mode, Shift selects a range from SelectedItem, Ctrl toggles one item,
        /// and a plain click selects only that item. Outside multi-select, only SelectedItem
        /// changes, plus the item is added to any SelectedItems list.
        /// </summary>
        private async Task OnClick(IDataObject item, MouseEventArgs e)
        {
            if (MultiSelect)
            {
                if (e.ShiftKey)
                {
                    // Shift-click with no SelectedItem leaves SelectedItems null.
                    SelectedItems = null;
                    if (SelectedItem != null && Items != null)
                    {
                        var reverse = false;
                        var range = new List<IDataObject>();
                        for(int x = 0; x < Items.Count(); x++)
                        {
                            var current = Items.ElementAt(x);
                            
                            // The flag flips at each of the two endpoints, so items from the first
                            // endpoint up to, but not including, the second are collected. With A
                            // B C D E, anchor B and a click on D, the range is B, C, and D is
                            // added below once it becomes SelectedItem.
                            if ((current == item) != (current == SelectedItem))
                            {
                                reverse = !reverse;
                            }

                            if (reverse)
                            {
                                range.Add(current);
                            }
                        }

                        // When the anchor comes after the clicked item, it is the excluded
                        // endpoint, so it is added here. Shift-clicking the anchor itself flips
                        // nothing, and this line yields just the anchor.
                        if (!range.Contains(SelectedItem))
                        {
                            range.Add(SelectedItem);
                        }

                        SelectedItems = range.ToList();
                    }
                }
                else if (e.CtrlKey)
                {
                    var temp = new List<IDataObject>();
                    if (SelectedItems != null)
                    {
                        temp.AddRange(SelectedItems);
                    }

                    if (item != null && temp.Contains(item))
                    {
                        temp.Remove(item);
                        // Ctrl-click on an item that is already selected removes it and also
                        // leaves SelectedItem null.
                        item = null;
                    }
                    else if(item != null)
                    {
                        temp.Add(item);
                    }

                    SelectedItems = temp.ToList();
                }
                else if (item != null)
                {
                    // A plain click replaces the selection with a new one-item list; a null item
                    // leaves it unchanged.
                    SelectedItems = [item];
                }

                await SelectedItemsChanged.InvokeAsync(SelectedItems);
            }

            // Add modifies SelectedItems in place; outside multi-select, that is the list the
            // parent supplied.
            SelectedItem = item;
            if (SelectedItems != null && item != null && !SelectedItems.Contains(item))
            {
                SelectedItems.Add(item);
            }

            // With null SelectedItems, both checks compare false and the flag is left as it is.
            // Otherwise the flag flips only when the count crosses between 1 and 2.
            if (SelectedItems?.Count > 1 && !MultiItemsSelected)
            {
                MultiItemsSelected = true;
                await MultiItemsSelectedChanged.InvokeAsync(MultiItemsSelected);
            }

            if (SelectedItems?.Count < 2 && MultiItemsSelected)
            {
                MultiItemsSelected = false;
                await MultiItemsSelectedChanged.InvokeAsync(MultiItemsSelected);
            }

            // The callbacks fire in this order, then OnUpdate lets the parent force a re-render.
            await SelectedItemChanged.InvokeAsync(SelectedItem);
            await SelectedItemsChanged.InvokeAsync(SelectedItems);
            await ItemClicked.InvokeAsync(new ItemClickedEventArgs { Item = SelectedItem, MouseEventArgs = e });

            OnUpdate?.Invoke();
        }

        

        /// <summary>
        /// Clamps the height to at least 100 px, so the row band covers at least ceil(100 / 55) = 2
        /// rows. Any JS failure is swallowed and leaves the earlier bounds in place.
        /// </summary>
        private void GetViewportBounds()
        {
            try
            {
                viewPortBoundingClientRect = js.Invoke<BoundingClientRect>("getBoundingRect", viewPort);
                if(viewPortBoundingClientRect != null)
                {
                    viewPortBoundingClientRect.Height = Math.Max(viewPortBoundingClientRect.Height, 100);
                }
            }
            catch { }
        }
    }
}
