/*
 * Lays out the scenes view as two columns: a growing left column with the Scenes panel above an
 * empty filler panel, and a right column listing ScenePotentialMembers. Both child components
 * receive the same Database instance this layout was given, so they render from one shared data
 * set.
 */
using Infinity.Client.Components.Scenes;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.DashboardLayout
{
    public class ScenesLayout : ComponentBase
    {
        // The data that is currently loaded.
        [Parameter]
        public Data Database { get; set; } = default!;

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; } = default!;

        [Inject]
        private DragDropService dragDropService { get; set; } = default!;

        [Inject]
        private StateService stateService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-row h-full w-full");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-col grow");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "rounded-r-lg mb-[1px] bg-dashboard-background ");
            builder.OpenComponent<Scenes.Scenes>(6);
            builder.AddComponentParameter(7, "Database", Database);
            builder.CloseComponent();
            builder.CloseElement();
            // The empty panel has a 100-pixel base height and flex-grow, so it takes up whatever
            // height the scenes panel leaves in the column.
            builder.AddMarkupContent(8, "\n\n        <div class=\"rounded-r-lg mt-[1px] bg-dashboard-background h-[100px] flex-grow\"></div>");
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n\n    ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "rounded-l-lg ml-[1px] bg-dashboard-background p-1");
            // The right column has no width class, so its content sets its width while the left
            // column grows into the remaining space.
            builder.OpenComponent<Scenes.ScenePotentialMembers>(12);
            builder.AddComponentParameter(13, "Database", Database);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
