/*
 * Edits an existing web link in place. Its Name and Address inputs, its preview and proxy toggles
 * and its two colour pickers all write straight into the Data object passed in by the parent, and
 * Add then sends that same object as an update command. OnInitialized copies Data's colours into
 * the colour parameters and into two preview fields, and the colour handlers keep those copies and
 * Data in step. When Data is null, the dialog frame still renders with its title but no fields,
 * and every handler leaves Data untouched.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace Infinity.Client.Components.WebLink
{
    public class EditWebLinkDialog : ComponentBase
    {
        [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Resource> localizer { get; set; }
        [Inject] private ApiService apiService { get; set; }
        /// <summary>
        /// The DTO being edited. The bindings below change it directly, so the caller's object
        /// shows edits as they are typed, before any update is sent.
        /// </summary>
        [Parameter] public Infinity.Shared.Dtos.WebLink Data { get; set; }
        /// <summary>
        /// Neither this nor foregroundColour is read by the rendering below. Both are written in
        /// OnInitialized and in the colour handlers.
        /// </summary>
        [Parameter] public string backgroundColour { get; set; }
        [Parameter] public string foregroundColour { get; set; }
        /// <summary>
        /// The two ColourSelector pickers are bound to these values. They start out equal to Data's
        /// colours, and both the pickers' two-way binding and the colour handlers update them.
        /// </summary>
        public string previewBackgroundColour { get; set; }
        public string previewForegroundColour { get; set; }

        /// <summary>
        /// Flips the flag here because the preview ToggleButton is given neither AutoToggle nor
        /// ValueChanged. Nothing reaches the API until Add runs.
        /// </summary>
        private void OnToggleWebPreviewClick()
        {
            if (Data is not null)
            {
                Data.ShowPreviewInKeys = !Data.ShowPreviewInKeys;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<UpdateCancelDialog>(0);
            __builder.AddComponentParameter(1, "OnAddClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Threading.Tasks.Task>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Threading.Tasks.Task>(this, (Add))));
            __builder.AddComponentParameter(2, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>($"{((Microsoft.Extensions.Localization.IStringLocalizer)localizer)[Resource.add]} Web Link"));
            __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) =>
            {
                // Guards every field below, since each one reads or writes a property of Data.
                if (Data is not null)
                {
                    __builder2.OpenElement(4, "div");
                    __builder2.AddAttribute(5, "class", "flex flex-col gap-1 w-full p-2");
                    __builder2.OpenElement(6, "div");
                    __builder2.AddAttribute(7, "class", "flex flex-row");
                    __builder2.AddMarkupContent(8, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Name</label>\n                ");
                    __builder2.OpenElement(9, "input");
                    __builder2.AddAttribute(10, "autofocus");
                    __builder2.AddAttribute(11, "type", "text");
                    __builder2.AddAttribute(12, "class", "w-full text-dashboard-input");
                    __builder2.AddAttribute(13, "id", "name");
                    __builder2.AddAttribute(14, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Data.Name));
                    // The oninput binding writes Data.Name on each keystroke, and
                    // SetUpdatesAttributeName keeps the typed text from being overwritten on
                    // re-render.
                    __builder2.AddAttribute(15, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Action<System.String>>(__value => Data.Name = __value), Data.Name));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(16, "\n            ");
                    __builder2.OpenElement(17, "div");
                    __builder2.AddAttribute(18, "class", "flex flex-row");
                    __builder2.AddMarkupContent(19, "<label class=\"min-w-[180px] text-right pr-4\" for=\"ipaddress\">Address</label>\n                ");
                    __builder2.OpenElement(20, "input");
                    __builder2.AddAttribute(21, "autofocus");
                    __builder2.AddAttribute(22, "type", "text");
                    __builder2.AddAttribute(23, "class", "w-full text-dashboard-input");
                    __builder2.AddAttribute(24, "id", "ipaddress");
                    __builder2.AddAttribute(25, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Data.Address));
                    // Address is bound the same way as Name, directly into Data.
                    __builder2.AddAttribute(26, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Action<System.String>>(__value => Data.Address = __value), Data.Address));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(27, "\n            ");
                    __builder2.AddMarkupContent(28, "<span>Show web preview in key area</span>\n            ");
                    __builder2.OpenComponent<Components.Buttons.ToggleButton>(29);
                    __builder2.AddComponentParameter(30, "Text", "Show preview in keys");
                    // Value shows the current Data flag. A click goes to OnToggleWebPreviewClick,
                    // which flips the flag, and because the EventCallback targets this component,
                    // it re-renders with the new value.
                    __builder2.AddComponentParameter(31, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(Data.ShowPreviewInKeys));
                    __builder2.AddComponentParameter(32, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnToggleWebPreviewClick)));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(33, "\n            ");
                    __builder2.OpenElement(34, "div");
                    __builder2.AddAttribute(35, "class", "flex flex-row items-center mt-3");
                    __builder2.OpenElement(36, "label");
                    __builder2.AddAttribute(37, "class", "min-w-[180px] text-right pr-4");
                    __builder2.AddAttribute(38, "for", "name");
                    __builder2.AddContent(39, ((Microsoft.Extensions.Localization.IStringLocalizer)localizer)[Resource.keycolour]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(40, "\n                ");
                    __builder2.OpenComponent<ColourSelector>(41);
                    // Each picker gets two callbacks. ColourChanged runs
                    // OnBackgroundColourChanged, which writes Data and the parameter copy. The
                    // Value and ValueChanged pair is a two-way binding that updates only
                    // previewBackgroundColour.
                    __builder2.AddComponentParameter(42, "ColourChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, OnBackgroundColourChanged)));
                    __builder2.AddComponentParameter(43, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(previewBackgroundColour));
                    __builder2.AddComponentParameter(44, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => previewBackgroundColour = __value, previewBackgroundColour))));
                    __builder2.AddComponentParameter(45, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => previewBackgroundColour));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(46, "\n            ");
                    __builder2.OpenElement(47, "div");
                    __builder2.AddAttribute(48, "class", "flex flex-row items-center");
                    __builder2.OpenElement(49, "label");
                    __builder2.AddAttribute(50, "class", "min-w-[180px] text-right pr-4");
                    __builder2.AddAttribute(51, "for", "name");
                    __builder2.AddContent(52, ((Microsoft.Extensions.Localization.IStringLocalizer)localizer)[Resource.textcolour]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(53, "\n                ");
                    __builder2.OpenComponent<ColourSelector>(54);
                    // The foreground picker is wired the same way, through
                    // OnForegroundColourChanged and previewForegroundColour.
                    __builder2.AddComponentParameter(55, "ColourChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, OnForegroundColourChanged)));
                    __builder2.AddComponentParameter(56, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(previewForegroundColour));
                    __builder2.AddComponentParameter(57, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => previewForegroundColour = __value, previewForegroundColour))));
                    __builder2.AddComponentParameter(58, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => previewForegroundColour));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(59, "\n            ");
                    __builder2.OpenElement(60, "div");
                    __builder2.AddAttribute(61, "class", "flex flex-row");
                    __builder2.AddMarkupContent(62, "<label class=\"min-w-[180px] text-right pr-4\" for=\"useproxy\">WEB UI proxy</label>\n                ");
                    __builder2.OpenComponent<Components.Buttons.ToggleButton>(63);
                    // Here the new state comes back through ValueChanged, which writes it into
                    // Data.UseProxy. The preview toggle above is flipped by its own OnClick
                    // handler instead.
                    __builder2.AddComponentParameter(64, "AutoToggle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder2.AddComponentParameter(65, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(Data.UseProxy));
                    __builder2.AddComponentParameter(66, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Boolean>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Data.UseProxy = __value, Data.UseProxy))));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
            }
            ));
            __builder.CloseComponent();
        }
        /// <summary>
        /// Returns the send task so the OnAddClick callback can await it. Data?.Id passes null when
        /// Data is null, and Data itself goes out as the payload of the update command built by
        /// ApiCommandHelpers.
        /// </summary>
        private async Task Add()
        {
            await apiService.SendCommandAsync(ApiCommandHelpers.Update(ApiCommandHelpers.WebLink(ApiCommand.Create(), Data?.Id), Data));
        }

        /// <summary>
        /// Keeps Data.ForegroundColour, the foregroundColour parameter and previewForegroundColour
        /// equal to the picked value. For example, picking #ff0000 sets all three to #ff0000. Both
        /// branches end with all three holding value, so an empty or null pick clears all of them.
        /// </summary>
        private void OnForegroundColourChanged(string value)
        {
            if (Data is not null)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    foregroundColour = Data.ForegroundColour = value;
                    previewForegroundColour = value;
                }
                else
                {
                    Data.ForegroundColour = foregroundColour = previewForegroundColour = value;
                }
            }
            // Runs even when Data is null, so the dialog re-renders after every picker change.
            StateHasChanged();
        }

        /// <summary>
        /// Background version of OnForegroundColourChanged: it writes the same value into
        /// Data.BackgroundColour, the backgroundColour parameter and previewBackgroundColour, and
        /// then re-renders.
        /// </summary>
        private void OnBackgroundColourChanged(string value)
        {
            if (Data is not null)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    backgroundColour = Data.BackgroundColour = value;
                    previewBackgroundColour = value;
                }
                else
                {
                    Data.BackgroundColour = backgroundColour = previewBackgroundColour = value;
                }
            }
            StateHasChanged();
        }

        /// <summary>
        /// Runs once before the first render, so later changes to the Data parameter do not refresh
        /// the colour copies. When Data is null, the preview fields stay null and the parameters
        /// keep whatever the parent passed.
        /// </summary>
        protected override void OnInitialized()
        {
            if (Data is not null)
            {
                backgroundColour = Data.BackgroundColour;
                foregroundColour = Data.ForegroundColour;
                // The previews start from the parameter copies just taken from Data, so both
                // pickers open on the link's saved colours.
                previewBackgroundColour = backgroundColour;
                previewForegroundColour = foregroundColour;
                base.OnInitialized();
            }
        }
    }
}
