using Infinity.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components
{
    /// <summary>
    /// Represents a control that allows organising items into pages that can be individually displayed.
    /// </summary>
    public class TabControl : ComponentBase
    {
        /// <summary>
        /// Gets or sets the active page of the TabControl.
        /// </summary>
        public TabPage? ActivePage { get; set; }

        /// <summary>
        /// Gets or sets the event callback that is invoked when the tab changes.
        /// </summary>
        [Parameter]
        public EventCallback<TabPage> TabChanged { get; set; }

        /// <summary>
        /// Gets or sets the child content of the TabControl.
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Gets or sets the content to be displayed in the tab box item.
        /// </summary>
        [Parameter]
        public RenderFragment TabBoxItem { get; set; }

        /// <summary>
        /// Gets or sets the CSS class for the component.
        /// </summary>
        [Parameter]
        public string Class { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the tabs should wrap across multiple lines.
        /// </summary>
        [Parameter]
        public bool IsMultiline { get; set; } = false;

        /// <summary>
        /// Gets or sets the list of tab pages.
        /// </summary>
        public List<TabPage> Pages { get; set; } = new List<TabPage>();

        /// <summary>
        /// Gets or sets the selected tab.
        /// </summary>
        [Parameter]
        public string SelectedTab { get; set; } = null;

        /// <summary>
        /// Gets or sets the event callback for when the selected tab changes.
        /// </summary>
        [Parameter]
        public EventCallback<string> SelectedTabChanged { get; set; }

        /// <summary>
        /// Renders the tab headers, the tab box item and the cascaded page content.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"flex flex-col w-full h-full overflow-y-clip  {Class}");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex bg-dashboard-area-titlebar");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", $"{TabContainerClass} select-none cursor-pointer");
            foreach (var tabPage in Pages)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "data-type", "tab");
                builder.AddAttribute(8, "data-id", tabPage.Title);
                builder.AddAttribute(9, "class", GetTabItemClass(tabPage));
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "text-center");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActivatePage(tabPage)));
                builder.OpenElement(13, "p");
                builder.AddAttribute(14, "style", string.IsNullOrEmpty(tabPage.TabTextColour) ? "" : $"color: {tabPage.TabTextColour};");
                builder.AddContent(15, tabPage.Title);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(16, "\n\n        ");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "flex items-start justify-end flex-grow");
            builder.AddContent(19, TabBoxItem);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(20, "\n\n    ");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "overflow-y-auto h-full");
            builder.OpenComponent<CascadingValue<TabControl>>(23);
            builder.AddComponentParameter(24, "Value", this);
            builder.AddComponentParameter(25, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(26, ChildContent)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private string TabContainerClass
        {
            get
            {
                return "flex flex-wrap";
            }
        }

        private string GetTabItemClass(TabPage tabPage)
        {
            var baseClass = "min-w-[100px]";
            var statusClass = ActivePage == tabPage ? "border-b border-dashboard-text" : "border-b border-transparent hover:border-b hover:border-gray-100 hover:border-opacity-50";

            return $"{baseClass} {statusClass}";
        }

        internal void AddPage(TabPage tabPage)
        {
            Pages.Add(tabPage);
            if (Pages.Count == 1 || (SelectedTab != null && tabPage.Title == SelectedTab))
            {
                ActivePage = tabPage;
            }
            StateHasChanged();
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            if(SelectedTab != null)
            {
                UpdateActiveTab(SelectedTab);
            }
        }

        private void UpdateActiveTab(string title)
        {
            if (string.IsNullOrEmpty(title) 
                || Pages == null)
            {
                return;
            }

            var targetPage = Pages.FirstOrDefault(p => p.Title == title);

            if (targetPage != null && ActivePage != targetPage)
            {
                ActivePage = targetPage;

                if(ActivePage.Title != SelectedTab)
                {
                    SelectedTab = ActivePage.Title;
                    SelectedTabChanged.InvokeAsync(SelectedTab);
                }
                StateHasChanged();
            }
        }

        private void ActivatePage(TabPage page)
        {
            if (ActivePage != page)
            {
                ActivePage = page;

                if (ActivePage.Title != SelectedTab)
                {
                    SelectedTab = ActivePage.Title;
                    SelectedTabChanged.InvokeAsync(SelectedTab);
                }
            }
        }

        public void SetActiveTabByTitle(string title)
        {
            var targetPage = Pages.FirstOrDefault(p => p.Title == title);
            if (targetPage != null)
            {
                ActivatePage(targetPage);
            }
        }
    }
}
