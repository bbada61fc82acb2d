/*
 * Shows an add/cancel dialog whose single name field is bound to a new manual Zone. Confirming
 * marks that zone's id as the item to select once it is added, then sends an add command through
 * ApiService in the background.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Infinity.Client.ResourceFiles;

namespace Infinity.Client.Components.Zones
{
    public class AddZoneDialog : ComponentBase
    {
        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        /// <summary>
        /// The id is assigned at construction, so CurrentAddItemId and the command carry the same
        /// id; each dialog instance holds exactly one zone.
        /// </summary>
        private Shared.Dtos.Zone zone = new Shared.Dtos.Zone
        {
            Id = Data.GenerateId(),
            IsManual = true,
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AddCancelDialog>(0);
            builder.AddComponentParameter(1, "OnAddClick", EventCallback.Factory.Create<Task>(this, Add));
            builder.AddComponentParameter(2, "Title", $"{localizer[Resource.add]} {localizer[Resource.zone]}");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "flex flex-col gap-1 w-full p-2");

                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", "flex flex-row");

                content.OpenElement(8, "label");
                content.AddAttribute(9, "class", "min-w-[180px] text-right pr-4");
                content.AddAttribute(10, "for", "name");
                content.AddContent(11, (string)localizer[Resource.name]);
                content.CloseElement();

                content.AddMarkupContent(12, "\n            ");

                content.OpenElement(13, "input");
                content.AddAttribute(14, "autofocus");
                content.AddAttribute(15, "type", "text");
                content.AddAttribute(16, "class", "w-full text-dashboard-input");
                content.AddAttribute(17, "id", "name");
                content.AddAttribute(18, "value", BindConverter.FormatValue(zone.Name, culture: null));
                // The binder writes each keystroke into zone.Name. SetUpdatesAttributeName tells
                // the renderer that this event changes the value attribute, so typed text is kept
                // across re-renders.
                content.AddAttribute(19, "oninput", EventCallback.Factory.CreateBinder(this, value => zone.Name = value, zone.Name, culture: null));
                content.SetUpdatesAttributeName("value");
                content.CloseElement();

                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void Add()
        {
           // Set before the command is sent, so any VirtualList whose Items later contain this id
           // can select it in InternalStateChanged.
           stateService.CurrentAddItemId = zone.Id;

            // Add returns without waiting for the command to finish; the dialog never sees whether
            // the command succeeded.
            _ = Task.Run(async () =>
            {
                await apiService.SendCommandAsync(
                        ApiCommand.Create()
                        .Zone(zone.Id)
                        .Add(zone)
                    );
            });
        }


    }
}
