using Infinity.Client.Services;
using Infinity.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components
{
    /// <summary>
    /// Represents a tab page in a tab control.
    /// </summary>
    public class TabPage : ComponentBase
    {
        /// <summary>
        /// Gets or sets the title of the tab page.
        /// </summary>
        [Parameter]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the colour of the text for the tab.
        /// </summary>
        [Parameter]
        public string TabTextColour { get; set; }

        /// <summary>
        /// Gets or sets the parent TabControl.
        /// </summary>
        [CascadingParameter]
        private TabControl Parent { get; set; }

        /// <summary>
        /// Gets or sets the child content of the tab page.
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Gets or sets the command strings associated with the tab page.
        /// </summary>
        [Parameter]
        public CommandStrings? CommandString { get; set; }

        /// <summary>
        /// Gets or sets the name of the tab page.
        /// </summary>
        [Parameter]
        public string TabName { get; set; }

        /// <summary>
        /// Gets the index of the tab page within its parent TabControl.
        /// </summary>
        public int? Index => Parent?.Pages.IndexOf(this);

        /// <summary>
        /// Called when the tab page is initialized.
        /// </summary>
        protected override void OnInitialized()
        {
            // A TabPage gets Parent only from a cascading TabControl; without one it cannot
            // register, so initialization fails.
            if (Parent == null)
                throw new ArgumentNullException("Parent", "TabPage must exist within a TabControl");
            // Registration puts the page in Parent.Pages, which Index searches to find this page's
            // position.
            Parent.AddPage(this);
        }

        [Inject]
        private CommandPipelineService commandPipelineService { get; set; }

        private bool isVisible;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Only the active page emits its content; inactive pages render nothing, so their
            // child components are removed.
            if (Parent != null && Parent.ActivePage == this)
            {
                __builder.AddContent(0, this.ChildContent);
                // isVisible holds the state from the previous render, so UpdateState runs only
                // when a page with a CommandString becomes visible, not on every render.
                if (CommandString.HasValue && !isVisible)
                {
                    commandPipelineService.UpdateState();
                }
                isVisible = true;
            }
            else
            {
                isVisible = false;
            }
        }
    }
}
