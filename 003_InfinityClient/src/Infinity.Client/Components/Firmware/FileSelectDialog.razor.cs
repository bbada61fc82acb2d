/*
 * Opens the browser's file picker when it is shown and closes itself once files are picked. It
 * renders no markup. OnInitializedAsync calls the JavaScript function openFileDialog and then
 * listens to the dashboard's static browser-change event. The handler closes the topmost dialog,
 * and Dispose detaches it. The upload itself is done by AvailableFirmware, which listens to the
 * same event.
 */
using Infinity.Client.Pages;
using Infinity.Client.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace Infinity.Client.Components.Firmware
{
    public class FileSelectDialog : ComponentBase, IDisposable
    {
        [Inject]
        private IJSInProcessRuntime js { get; set; }

        [Inject]
        private DialogService dialogService { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }

        protected override async Task OnInitializedAsync()
        {
            // The handler is attached only after this call returns, so a selection raised before
            // then does not close the dialog.
            await js.InvokeAsync<string>("openFileDialog");
            Dashboard.OnBrowserChanged += OnBrowserChanged;
        }

        private void OnBrowserChanged(object? sender, InputFileChangeEventArgs e)
        {
            // When a file is selected, close the dialog
            dialogService.CloseTopDialog();
        }


        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
        }

        void IDisposable.Dispose()
        {
            Dashboard.OnBrowserChanged -= OnBrowserChanged;
        }
    }

}
