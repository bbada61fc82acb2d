/*
 * Draws a single user-group tile, and only when the inherited Data holds a value. The tile is an
 * outer div tagged with a type label and the item's Id. Inside it, an ItemIcon shows a
 * rounded-rectangle shape and takes its selection and accent state from properties inherited from
 * ItemBase. Over the icon sits the group's name in ScalingText, coloured by ForegroundColour.
 */
using Infinity.Client.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Users
{
    public class UserGroup : ItemBase, IDtoRenderer<Infinity.Shared.Dtos.UserGroup>
    {
        [Inject]
        private DataService dataService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // When Data is null the component renders nothing at all, not even the outer div.
            if ((object)base.Data != null)
            {
                // Data is cast through object to the DTO type; any other runtime type throws
                // InvalidCastException here.
                Infinity.Shared.Dtos.UserGroup userGroup = (Infinity.Shared.Dtos.UserGroup)(object)base.Data;
                // The integer first arguments are Blazor sequence numbers used to diff renders, so
                // they must stay fixed per call site.
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "text-dashboard-text relative h-full");
                __builder.AddAttribute(2, "data-type", "Zone");
                __builder.AddAttribute(3, "data-id", (object)Data.Id);
                __builder.OpenComponent<ItemIcon>(4);
                __builder.AddComponentParameter(5, "IsSelected", ((object)(bool)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(IsSelected))));
                __builder.AddComponentParameter(6, "AccentText", ((object)(string)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(AccentText))));
                // The component's AccentColour is passed to the icon under the name
                // AccentBackgroundColour.
                __builder.AddComponentParameter(7, "AccentBackgroundColour", ((object)(string)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(AccentColour))));
                __builder.AddComponentParameter(8, "AccentTextColour", ((object)(string)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(AccentTextColour))));
                __builder.AddComponentParameter(9, "HideAccents", ((object)(bool)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(HideAccents))));
                __builder.AddAttribute(10, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenElement(11, "path");
                    // The path outlines a 90 by 50 box whose corners are short cubic curves, for
                    // example from (6,50) to (0,45).
                    __builder2.AddAttribute(12, "d", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z");
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(13, "\n\n        ");
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "flex flex-col justify-center items-center  h-full relative");
                // The style is built by concatenation, so a null ForegroundColour yields "color:
                // ;".
                __builder.AddAttribute(16, "style", "color: " + ForegroundColour + ";");
                __builder.OpenComponent<ScalingText>(17);
                __builder.AddComponentParameter(18, "Text", ((object)(string)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(userGroup.Name))));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }
}
