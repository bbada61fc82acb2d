/*
 * Backs a single-button dialog. A click, or Enter when ClickButton1OnEnter is set, runs Button1.
 * Button1 first closes the topmost dialog through the shared dialog service if AutoCloseOnButton1
 * is set, then starts OnButton1Click.
 */
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Dialogs
{
    public partial class OneButtonDialog : ComponentBase
    {
        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public String? Title { get; set; }
        [Parameter]
        public String? Button1Text { get; set; }
        [Parameter]
        public Boolean AutoCloseOnButton1 { get; set; } = true;
        [Parameter]
        public Boolean ClickButton1OnEnter { get; set; } = true;

        [Parameter]
        public EventCallback<Task> OnButton1Click { get; set; }

        [Inject] private DialogService dialogService { get; set; } = default!;
        
        [Inject] private IStringLocalizer<Resource> localizer { get; set; } = default!;

        private void OnKeyPress(KeyboardEventArgs e)
        {
            // The key name comparison is exact, so only the "Enter" key value triggers the button.
            if (ClickButton1OnEnter && e.Key == "Enter")
            {
                Button1();
            }
        }

        private void Button1()
        {
            if (AutoCloseOnButton1)
            {
                dialogService.CloseTopDialog();
            }
           // The callback starts after the close and is not awaited, so its work runs once the
           // dialog is already off the stack.
           OnButton1Click.InvokeAsync();
        }
    }
}
