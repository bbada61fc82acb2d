/*
 * Renders a party line's destinations as a multi-select list for the selected scene, below a
 * DtoVisualizer. The party line stores destination ids, which are resolved against the global
 * destination data before display. The current selection lives in the state service's
 * SelectedPartylineDevice, the same field the devices view uses, so both views read and write one
 * selection.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Infinity.Client.Components.PartyLines
{
	public class PartylineDestinations : ComponentBase
	{
		[Parameter] public IDataObject Data { get; set; }
		[Parameter] public Action OnUpdate { get; set; }

		[Inject] private UserService userService { get; set; }
		[Inject] private DialogService dialogService { get; set; }
		[Inject] private ApiService apiService { get; set; }
		[Inject] private DragDropService dragDropService { get; set; }
		[Inject] private StateService stateService { get; set; }
		[Inject] private DataService dataService { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// A direct cast: a null Data gives null and skips the list, but a non-null object of
			// another type throws here.
			var partyLine = (Shared.Dtos.PartyLine)Data;

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "flex flex-row gap-1 p-1 w-full");
			builder.OpenElement(2, "div");
			builder.OpenComponent<DtoVisualizer>(3);
			builder.CloseComponent();
			builder.CloseElement();

			if (partyLine != null && partyLine.Destinations != null)
			{
				// Join keeps the party line's id order and yields one entry per matching id, so a
				// repeated id shows its destination twice, and ids with no global match drop out.
				// With no scene selected, only destinations whose SceneId is null pass the filter.
				var destinations = partyLine.Destinations
					.Join(dataService.Data.Destinations,
						partyLineId => partyLineId,
						destination => destination.Id,
						(partyLineId, destination) => destination)
					.Where(x => !string.IsNullOrEmpty(x.Id) && x.SceneId == stateService.SelectedScene?.Id).ToList();

				builder.OpenComponent<VirtualList>(4);
				builder.AddComponentParameter(5, "Class", "h-dashboard-icon-height w-full h-full relative");
				builder.AddComponentParameter(6, "MultiSelect", true);
				builder.AddComponentParameter(7, "UseFlow", false);
				builder.AddComponentParameter(8, "Items", destinations);
				builder.AddComponentParameter(9, "UseParent", partyLine);
				builder.AddComponentParameter(10, "OnUpdate", new Action(Update));
				// Selection is read from and written back to shared state rather than kept in this
				// component.
				builder.AddComponentParameter(11, "SelectedItems", stateService.SelectedPartylineDevice);
				builder.AddComponentParameter(12, "SelectedItemsChanged", EventCallback.Factory.Create<List<IDataObject>>(this, value =>
				{
					stateService.SelectedPartylineDevice = value;
				}));
				builder.CloseComponent();
			}

			builder.CloseElement();
		}

		private void Update()
		{
			// Re-render first so this list reflects the change, then let the parent react.
			StateHasChanged();
			OnUpdate?.Invoke();
		}
	}
}
