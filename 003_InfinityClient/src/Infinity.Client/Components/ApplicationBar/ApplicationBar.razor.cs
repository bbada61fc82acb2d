/*
 * Draws the top application bar as a 30-pixel-high row of three cells: a left cell that holds the
 * scene picker, a middle cell that grows to fill the free width and shows the logo, and a right
 * cell with the tab strip. The loaded Database arrives as a parameter and is handed straight to
 * the scene picker.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.ApplicationBar
{
    public class ApplicationBar : ComponentBase
    {
        [Inject]
        private UserService userService { get; set; } = default!;

		[Inject]
        private DataService dataService { get; set; } = default!;

        [Inject]
        private StateService stateService { get; set; } = default!;

        [Parameter]
        public Data Database { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "w-full h-[30px] flex flex-row bg-dashboard-area-appbar");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "min-w-dashboard-icon-width w-fit h-full");
            // When the user has no scenes, the left cell is still emitted but left empty, so the
            // logo and tabs keep the same place in the row.
            if (userService.HasScenes())
            {
                builder.OpenComponent<SceneSelection>(4);
                builder.AddComponentParameter(5, "Database", Database);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(6, "\n    ");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "min-w-dashboard-icon-width grow h-full");
            builder.OpenComponent<Logo>(9);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n    ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "min-w-dashboard-icon-width w-fit h-full");
            builder.OpenComponent<Tabs>(13);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
