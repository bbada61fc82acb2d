/*
 * Wraps the shared two-button dialog as an Add/Cancel dialog. The parent supplies the title, body
 * content, enabled flags, delays and two callbacks. The first button runs the add callback and the
 * second runs the cancel callback. After its callback, each handler may close the topmost dialog
 * through the dialog service, depending on its auto-close flag.
 */
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Dialogs;

public class AddCancelDialog : ComponentBase
{
    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; }

    [Inject]
    private DialogService dialogService { get; set; }

    [Inject]
    private ApiService apiService { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// Awaited by Add before any closing. A handler that does asynchronous work therefore runs to
    /// completion while the dialog is still on screen.
    /// </summary>
    [Parameter]
    public EventCallback<Task> OnAddClick { get; set; }

    [Parameter]
    public EventCallback<Task> OnCancelClick { get; set; }

    /// <summary>
    /// When true, Cancel closes the topmost dialog after OnCancelClick finishes. Set it to false to
    /// keep the dialog open.
    /// </summary>
    [Parameter]
    public bool AutoCloseOnCancel { get; set; } = true;

    /// <summary>
    /// Despite its name, this flag controls closing after the Add button, not after any update.
    /// </summary>
    [Parameter]
    public bool AutoCloseOnUpdate { get; set; } = true;

    [Parameter]
    public string Title { get; set; } = "Add";

    [Parameter]
    public bool IsButton1Enabled { get; set; } = true;

    [Parameter]
    public bool IsButton2Enabled { get; set; } = true;

    /// <summary>
    /// Forwarded unchanged to the inner dialog's first button. Null leaves that parameter unset in
    /// value.
    /// </summary>
    [Parameter]
    public int? Button1Delay { get; set; }

    [Parameter]
    public int? Button2Delay { get; set; }

    /// <summary>
    /// Bound to the inner dialog's first button. If OnAddClick throws, the await rethrows and
    /// CloseTopDialog is skipped, so the dialog stays open.
    /// </summary>
    private async Task Add()
    {
        await OnAddClick.InvokeAsync();
        if (AutoCloseOnUpdate)
        {
            dialogService.CloseTopDialog();
        }
    }

    /// <summary>
    /// Bound to the second button and mirrors Add, gated by AutoCloseOnCancel instead.
    /// </summary>
    private async Task Cancel()
    {
        await OnCancelClick.InvokeAsync();
        if (AutoCloseOnCancel)
        {
            dialogService.CloseTopDialog();
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<TwoButtonDialog>(0);
        __builder.AddComponentParameter(1, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Title));
        // Button labels come from the localized resources, while Title is used as given.
        __builder.AddComponentParameter(2, "Button1Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(localizer[Resource.add]));
        __builder.AddComponentParameter(3, "Button2Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(localizer[Resource.cancel]));
        __builder.AddComponentParameter(4, "IsButton1Enabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsButton1Enabled));
        __builder.AddComponentParameter(5, "IsButton2Enabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsButton2Enabled));
        __builder.AddComponentParameter(6, "Button1Delay", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(Button1Delay));
        __builder.AddComponentParameter(7, "Button2Delay", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(Button2Delay));
        __builder.AddComponentParameter(8, "OnButton1Click", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Threading.Tasks.Task>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Threading.Tasks.Task>(this, new System.Func<global::System.Threading.Tasks.Task>(Add))));
        __builder.AddComponentParameter(9, "OnButton2Click", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Threading.Tasks.Task>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Threading.Tasks.Task>(this, new System.Func<global::System.Threading.Tasks.Task>(Cancel))));
        // The caller's ChildContent becomes the body of the inner dialog.
        __builder.AddAttribute(10, "ChildContent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RenderFragment>((__builder2) =>
        {
            __builder2.AddContent(11, ChildContent);
        }));
        __builder.CloseComponent();
    }
}
