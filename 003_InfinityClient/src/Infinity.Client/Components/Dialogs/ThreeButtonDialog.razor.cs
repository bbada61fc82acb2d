/*
 * Backs a three-button dialog. Each button starts its own callback and then, if that button's
 * auto-close flag is set, closes the topmost dialog through the shared dialog service. Enter maps
 * to button 1 when ClickButton1OnEnter is set. Escape always maps to button 3, making it the
 * cancel path.
 */
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Dialogs
{
    public partial class ThreeButtonDialog : ComponentBase
    {
        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public String? Title { get; set; }
        [Parameter]
        public String? Button1Text { get; set; }
        [Parameter]
        public String? Button2Text { get; set; }
        [Parameter]
        public String? Button3Text { get; set; }

        [Parameter]
        public Boolean AutoCloseOnButton1 { get; set; } = true;
        [Parameter]
        public Boolean AutoCloseOnButton2 { get; set; } = true;
        [Parameter]
        public Boolean AutoCloseOnButton3 { get; set; } = true;
        [Parameter]
        public Boolean ClickButton1OnEnter { get; set; } = true;

        [Parameter]
        public EventCallback<Task> OnButton1Click { get; set; }
        [Parameter]
        public EventCallback<Task> OnButton2Click { get; set; }
        [Parameter]
        public EventCallback<Task> OnButton3Click { get; set; }

        [Parameter]
        public String? Button1ForegroundColour { get; set; }
        [Parameter]
        public String? Button2ForegroundColour { get; set; }
        /// <summary>
        /// Default style class for button 3, in line with its role as the Escape target.
        /// </summary>
        [Parameter]
        public String? Button3ForegroundColour { get; set; } = "dashboard-button-cancel";

        [Inject] private DialogService dialogService { get; set; } = default!;
        
        [Inject] private IStringLocalizer<Resource> localizer { get; set; } = default!;

        private void OnKeyPress(KeyboardEventArgs e)
        {
            // When ClickButton1OnEnter is false, Enter falls through to the Escape test and does
            // nothing. Escape still works either way.
            if (ClickButton1OnEnter && e.Key == "Enter")
            {
                Button1();
            }
            else if (e.Key == "Escape")
            {
                Button3();
            }
        }

        /// <summary>
        /// In all three handlers the callback is started before the close but not awaited. The
        /// dialog can therefore close while the callback's asynchronous work is still running.
        /// </summary>
        private void Button1()
        {
            OnButton1Click.InvokeAsync();

            // If AutoCloseOnButton1 is false, the dialog stays open and the callback or markup
            // must close it.
            if (AutoCloseOnButton1)
            {
                dialogService.CloseTopDialog();
            }
        }

        private void Button2()
        {
            OnButton2Click.InvokeAsync();

            if (AutoCloseOnButton2)
            {
                dialogService.CloseTopDialog();
            }
        }

        private void Button3()
        {
            OnButton3Click.InvokeAsync();

            if (AutoCloseOnButton3)
            {
                dialogService.CloseTopDialog();
            }
        }
    }
}
