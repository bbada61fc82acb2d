/*
 * Shows a dialog with Name and Address text boxes that fill in a new web-link DTO. When the
 * dialog's add action fires, it sends that DTO to the API through ApiService. The inputs write
 * into the webLink field as the user types, and Add later reads that same field, so the values
 * sent are whatever the boxes held at the click. AddCancelDialog supplies the frame, the title
 * area and the add button; this component supplies the callback and the child content.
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
using Microsoft.AspNetCore.Components.Web;
namespace Infinity.Client.Components.WebLink
{
    public class AddWebLinkDialog : ComponentBase
    {
        [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Resource> localizer { get; set; }
        [Inject] private ApiService apiService { get; set; }
        /// <summary>
        /// Created once for each component instance, so its Id is whatever a new DTO object holds.
        /// Every keystroke changes this one object, and Add does not reset it.
        /// </summary>
        private Infinity.Shared.Dtos.WebLink webLink = new Shared.Dtos.WebLink();
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<AddCancelDialog>(0);
            // Add is wrapped as an EventCallback for AddCancelDialog. Because Add returns void,
            // the callback's task completes at once instead of waiting for the send.
            __builder.AddComponentParameter(1, "OnAddClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Threading.Tasks.Task>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Threading.Tasks.Task>(this, (Add))));
            // The title is the localized Resource.add text with the fixed English words Web Link
            // appended after a space.
            __builder.AddComponentParameter(2, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>($"{((Microsoft.Extensions.Localization.IStringLocalizer)localizer)[Resource.add]} Web Link"));
            __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(4, "div");
                __builder2.AddAttribute(5, "class", "flex flex-col gap-1 w-full p-2");
                __builder2.OpenElement(6, "div");
                __builder2.AddAttribute(7, "class", "flex flex-row");
                __builder2.AddMarkupContent(8, "<label class=\"min-w-[180px] text-right pr-4\" for=\"name\">Name</label>\n            ");
                __builder2.OpenElement(9, "input");
                __builder2.AddAttribute(10, "autofocus");
                __builder2.AddAttribute(11, "type", "text");
                __builder2.AddAttribute(12, "class", "w-full text-dashboard-input");
                __builder2.AddAttribute(13, "id", "name");
                __builder2.AddAttribute(14, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(webLink.Name));
                // Binding on oninput instead of onchange updates webLink.Name on each keystroke.
                // SetUpdatesAttributeName below marks value as the attribute this event updates,
                // so re-renders keep the text the user typed.
                __builder2.AddAttribute(15, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Action<System.String>>(__value => webLink.Name = __value), webLink.Name));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(16, "\n        ");
                __builder2.OpenElement(17, "div");
                __builder2.AddAttribute(18, "class", "flex flex-row");
                __builder2.AddMarkupContent(19, "<label class=\"min-w-[180px] text-right pr-4\" for=\"ipaddress\">Address</label>\n            ");
                __builder2.OpenElement(20, "input");
                __builder2.AddAttribute(21, "autofocus");
                __builder2.AddAttribute(22, "type", "text");
                __builder2.AddAttribute(23, "class", "w-full text-dashboard-input");
                __builder2.AddAttribute(24, "id", "ipaddress");
                __builder2.AddAttribute(25, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(webLink.Address));
                // Same binding as Name, here for the Address property. The element id ipaddress
                // matches the label's for attribute.
                __builder2.AddAttribute(26, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Action<System.String>>(__value => webLink.Address = __value), webLink.Address));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }
        private void Add()
        {
            // The send runs on a thread-pool task that Add does not await, so the dialog's
            // callback returns before the command is actually sent.
            Task.Run(async () =>
            {
                // The command is built from the inside out: a new ApiCommand is tagged through
                // ApiCommandHelpers.WebLink with the link's Id, and ApiCommandHelpers.Add then
                // attaches the DTO.
                await apiService.SendCommandAsync(ApiCommandHelpers.Add(ApiCommandHelpers.WebLink(ApiCommand.Create(), webLink.Id), webLink));
            });
        }
    }
}
