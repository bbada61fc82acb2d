/*
 * Shows a custom-colour dialog built around a canvas colour picker drawn by JavaScript. Below the
 * canvas is a row of previously saved colours that can be clicked to load into the picker.
 * `internalSelectedColour` holds the current choice: it is seeded once from `SelectedColour`,
 * passed to `showColourPicker` after the first render, and updated by swatch clicks. On OK, the
 * colour is read back from JavaScript, saved as a new `CustomColour` through the API, and handed
 * to the owning `ColourSelector`.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Infinity.Client.Components
{
    public class ColourPicker : ComponentBase
    {
        [Inject]
        private DataService dataService { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        [Inject]
        private IJSInProcessRuntime js { get; set; }

        [Parameter]
        public string? SelectedColour { get; set; }

        [Parameter]
        public ColourSelector? ColourSelector { get; set; }

        private bool firstRun = true;
        private string? internalSelectedColour;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<OkOnlyDialog>(0);
            builder.AddComponentParameter(1, "OnAddClick", EventCallback.Factory.Create<Task>(this, OkClick));
            // The dialog does not close itself on OK; closing is left to whatever
            // `ColourSelector.ColourClick` does.
            builder.AddComponentParameter(2, "AutoCloseOnOK", false);
            builder.AddComponentParameter(3, "Title", "Custom Colour");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "flex flex-col");
                content.AddMarkupContent(7, "<canvas id=\"colorPickerCanvas\" width=\"400\" height=\"400\"></canvas>");
                content.AddMarkupContent(8, "<h1>Previous colours</h1>");
                content.OpenElement(9, "div");
                content.AddAttribute(10, "class", "h-[40px] flex space-x-2");

                List<CustomColour> colours = dataService.Data.CustomColours.ToList();
                // Swatches are emitted from the end of the stored list back to its start.
                for (int i = colours.Count - 1; i >= 0; i--)
                {
                    CustomColour colour = colours[i];
                    // Entries with no colour value cannot be shown or applied, so they get no
                    // swatch.
                    if (string.IsNullOrEmpty(colour.ColourValue))
                    {
                        continue;
                    }

                    // The swatch matching the current selection gets the highlight border.
                    string border = colour.ColourValue == internalSelectedColour ? "border-dashboard-item-highlight" : "border-dashboard-item";
                    content.OpenElement(11, "div");
                    content.AddAttribute(12, "class", $"w-[40px] h-[40px] cursor-pointer border-2 {border}");
                    content.AddAttribute(13, "style", "background-color: " + colour.ColourValue + ";");
                    // `colour` is declared inside the loop, so each click handler keeps its own
                    // swatch value.
                    content.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectColour(colour.ColourValue)));
                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void SelectColour(string colour)
        {
            object[] args = { colour };
            // The selection is recorded even when empty, but the canvas is only updated for a
            // non-empty value.
            internalSelectedColour = colour;
            if (!string.IsNullOrEmpty(colour))
            {
                js.InvokeVoid("setColorFromHexCode", args);
            }
        }

        protected override void OnParametersSet()
        {
            // Only the first parameter set seeds the selection, so later re-renders by the parent
            // do not overwrite a colour the user has picked.
            if (firstRun)
            {
                internalSelectedColour = SelectedColour;
                firstRun = false;
            }
            base.OnParametersSet();
        }

        protected async Task OkClick()
        {
            //get current colour and update settings in the API
            internalSelectedColour = js.Invoke<string>("getCurrentColor");
            // Without a `ColourSelector` to report back to, nothing is saved.
            if (this.ColourSelector is not null)
            {
                //save the new colour in the Database
                CustomColour colour = new CustomColour() { ColourValue = internalSelectedColour };
                await apiService.SendCommandAsync(ApiCommandHelpers.Add(ApiCommandHelpers.CustomColour(ApiCommand.Create()), colour));

                //update the calling ColourPicker with the new colour
                this.ColourSelector.ColourClick(internalSelectedColour, null);
                await Task.CompletedTask;
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The canvas element exists only after the first render, so the JavaScript picker is
            // set up then, starting from the initial selection.
            if (firstRender)
            {
                await js.InvokeVoidAsync("showColourPicker", "colorPickerCanvas", internalSelectedColour);
            }
        }
    }
}
