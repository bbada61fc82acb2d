/*
 * Renders a dialog for editing a user group passed in as a parameter and sends an update command
 * when UpdateCancelDialog fires OnAddClick. The inputs bind with oninput straight into the passed
 * UserGroup object. Because it is a reference type, the caller's instance changes as the user
 * types, before any update is sent. The method named Add sends an Update command for that same
 * object.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Infinity.Client.Components.Buttons;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Client.ResourceFiles;
using Microsoft.Extensions.Localization;


namespace Infinity.Client.Components.Users;
public class EditUserGroupDialog : ComponentBase
{
    [Inject] TailwindColourService tailwindColourService { get; set; }
    [Inject] StateService stateService { get; set; }
    [Inject] IStringLocalizer<Resource> localizer { get; set; }  
    [Inject] ApiService apiService { get; set; }
    /// <summary>
    /// There is no default value. When it is null the dialog body renders empty and Add sends
    /// nothing.
    /// </summary>
    [Parameter] public Shared.Dtos.UserGroup UserGroup { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Infinity.Client.Components.Dialogs.UpdateCancelDialog>(0);
        // UpdateCancelDialog receives Add through a parameter named OnAddClick and decides when to
        // invoke it.
        __builder.AddComponentParameter(1, "OnAddClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Threading.Tasks.Task>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Threading.Tasks.Task>(this, new System.Func<System.Threading.Tasks.Task>(this.Add))
));
        __builder.AddComponentParameter(2, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>($"{localizer[Resource.edit]} User Group")
);
        __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // Without this guard, the Name and Description bindings would dereference a null
            // UserGroup during render.
            if(this.UserGroup != null) {
            __builder2.OpenElement(4, "div");
            __builder2.AddAttribute(5, "class", "flex flex-col gap-1 w-full p-2");
            __builder2.OpenElement(6, "div");
            __builder2.AddAttribute(7, "class", "flex flex-row");
            __builder2.OpenElement(8, "label");
            __builder2.AddAttribute(9, "class", "min-w-[180px] text-right pr-4");
            __builder2.AddAttribute(10, "for", "name");
            __builder2.AddContent(11, localizer[Resource.name]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(12, "\r\n                ");
            __builder2.OpenElement(13, "input");
            __builder2.AddAttribute(14, "type", "text");
            __builder2.AddAttribute(15, "class", "w-full text-dashboard-input");
            __builder2.AddAttribute(16, "id", "name");
            __builder2.AddAttribute(17, "autofocus");
            __builder2.AddAttribute(18, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(this.UserGroup.Name));
            // Each keystroke writes Name into the caller's UserGroup object, so the parent sees
            // the new text even if no update is sent.
            __builder2.AddAttribute(19, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => this.UserGroup.Name = __value, this.UserGroup.Name), default));
            __builder2.SetUpdatesAttributeName("value");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(20, "\r\n            ");
            __builder2.OpenElement(21, "div");
            __builder2.AddAttribute(22, "class", "flex flex-row");
            __builder2.AddMarkupContent(23, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Description</label>\r\n                ");
            __builder2.OpenElement(24, "input");
            __builder2.AddAttribute(25, "type", "text");
            __builder2.AddAttribute(26, "class", "w-full text-dashboard-input");
            __builder2.AddAttribute(27, "id", "name");
            __builder2.AddAttribute(28, "autofocus");
            __builder2.AddAttribute(29, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(this.UserGroup.Description));
            __builder2.AddAttribute(30, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => this.UserGroup.Description = __value, this.UserGroup.Description), default));
            __builder2.SetUpdatesAttributeName("value");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
            }

        }
        ));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Despite its name, this sends an Update command, not an Add.
    /// </summary>
    async Task Add()
    {
        if(UserGroup != null)
        {
            // The command is keyed by UserGroup.Id, and the whole edited object is sent as the
            // update payload.
            await apiService.SendCommandAsync(ApiCommandHelpers.UserGroup(ApiCommand.Create(), UserGroup.Id).Update(UserGroup));
        }
    }

}
