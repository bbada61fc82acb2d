/*
 * Shows a text under a title in a box sized from MaxWidth and MaxHeight, and closes the topmost
 * dialog when its close handler runs.
 */
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Dialogs;

public partial class TextDialog : ComponentBase
{
    [Parameter]
    public String? Text { get; set; }

    [Parameter]
    public String? Title { get; set; }

    [Parameter]
    public Int32? MaxWidth { get; set; }

    [Parameter]
    public Int32? MaxHeight { get; set; }

    /// <summary>
    /// A null size interpolates as empty, giving for example "width: px;". Values of 400 and 300
    /// give "width: 400px; height: 300px;".
    /// </summary>
    private String DivStyle => $"width: {MaxWidth}px; height: {MaxHeight}px;";

    [Inject] private DialogService dialogService { get; set; } = default!;

    private void CloseClick()
    {
        dialogService.CloseTopDialog();
    }
}
