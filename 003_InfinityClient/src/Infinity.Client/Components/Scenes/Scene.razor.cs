/*
 * Renders a scene tile: an outer div tagged with its type and id, an ItemIcon whose selection and
 * accent values come from ItemBase and which draws a rounded rectangle, and the scene name in a
 * ScalingText. When Data is null the component renders nothing.
 */
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Scenes
{
    /// <summary>
    /// The control for a scene.
    /// </summary>
    public class Scene : ItemBase, IDtoRenderer<Infinity.Shared.Dtos.Scene>
    {
        /// <summary>
        /// Builds the scene tile with its icon and name.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Data != null)
            {
                // The cast assumes Data is a Scene DTO; any other type throws an
                // InvalidCastException here.
                var scene = (Infinity.Shared.Dtos.Scene)Data;
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "text-dashboard-text relative h-full");
                // The data-type and data-id attributes let the tile's element be identified in the
                // DOM by kind and id.
                builder.AddAttribute(2, "data-type", "Scene");
                builder.AddAttribute(3, "data-id", Data.Id);
                builder.OpenComponent<ItemIcon>(4);
                builder.AddComponentParameter(5, "IsSelected", IsSelected);
                builder.AddComponentParameter(6, "AccentText", AccentText);
                builder.AddComponentParameter(7, "HideAccents", HideAccents);
                builder.AddComponentParameter(8, "AccentBackgroundColour", AccentColour);
                builder.AddComponentParameter(9, "AccentTextColour", AccentTextColour);
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(icon =>
                {
                    icon.OpenElement(11, "path");
                    // The path traces a 90 by 50 rectangle, drawing each corner as a cubic curve
                    // so the corners appear rounded.
                    icon.AddAttribute(12, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                    icon.CloseElement();
                }));
                builder.CloseComponent();
                // This adds whitespace markup between the icon and the text block.
                builder.AddMarkupContent(13, "\n\n        ");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "flex flex-col justify-center items-center  h-full relative");
                builder.OpenComponent<ScalingText>(16);
                builder.AddComponentParameter(17, "Text", scene.Name);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
