/*
 * Backs a two-button dialog whose handlers await their callback before deciding whether to close
 * the topmost dialog. Closing needs both the button's auto-close parameter and a false
 * SupressAutoClose on the shared dialog service. Enter triggers button 1 and Escape triggers
 * button 2, each only while that button is enabled.
 */
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Dialogs
{
    public partial class TwoButtonDialog : ComponentBase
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
        public Boolean AutoCloseOnButton1 { get; set; } = true;
        [Parameter]
        public Boolean AutoCloseOnButton2 { get; set; } = true;
        [Parameter]
        public Boolean ClickButton1OnEnter { get; set; } = true;

        [Parameter]
        public Int32? Button1Delay { get; set; }
        [Parameter]
        public Int32? Button2Delay { get; set; }

        /// <summary>
        /// Here this flag gates only the keyboard shortcut. The markup handles the clickable
        /// button.
        /// </summary>
        [Parameter]
        public Boolean IsButton1Enabled { get; set; } = true;
         
        [Parameter]
        public Boolean IsButton2Enabled { get; set; } = true;
         
        [Parameter]
        public EventCallback<Task> OnButton1Click { get; set; }

        [Parameter]
        public EventCallback<Task> OnButton2Click { get; set; }

        [Inject] private DialogService dialogService { get; set; } = default!;
        
        [Inject] private IStringLocalizer<Resource> localizer { get; set; } = default!;

        private async Task OnKeyPress(KeyboardEventArgs e)
        {
            // If Enter arrives with button 1 disabled or ClickButton1OnEnter false, it falls to
            // the Escape test and is ignored. Escape with button 2 disabled is ignored too.
            if (ClickButton1OnEnter && IsButton1Enabled && e.Key == "Enter")
            {
                await Button1();
            }
            else if (IsButton2Enabled && e.Key == "Escape")
            {
                await Button2();
            }
        }

        private async Task Button1()
        {
            // Awaiting first means SupressAutoClose is read only after the callback finishes, so
            // any change the callback makes to it takes effect on this click.
            await OnButton1Click.InvokeAsync();

            // Both conditions must hold. For example, AutoCloseOnButton1 true with
            // SupressAutoClose true leaves the dialog open.
            if (AutoCloseOnButton1 && !dialogService.SupressAutoClose)
            {
                dialogService.CloseTopDialog();
            }
        }


        private async Task Button2()
        {
            await OnButton2Click.InvokeAsync();
            
            if (AutoCloseOnButton2 && !dialogService.SupressAutoClose)
            {
                dialogService.CloseTopDialog();
            }
        }
    }
}
