/*
 * Code-behind for a Blazor component that shows zone members and lets the user release the
 * selected ones from the selected zones. OnInitialized subscribes the component's re-render to the
 * shared state service and builds its buttons, and Dispose removes that subscription. The single
 * global Remove button sends release commands through the API service.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Zones
{
    public partial class ZoneMembers : IDisposable
    {
        [Parameter]
        public string Class { get; set; }

        public List<IDataObject> SelectedItems { get; set; }
        public IDataObject SelectedItem { get; set; }

        public void Dispose()
        {
            // Removes the handler added in OnInitialized, so a disposed component no longer
            // re-renders on state changes.
            stateService.StateChange -= StateHasChanged;
        }
        /// <summary>
        /// The comparison ignores case, so "SOURCE" becomes "Input" and "Destination" becomes
        /// "Output". Any other text is returned unchanged.
        /// </summary>
        private string ConvertSourceDestinationText(string text)
        {
            if (string.Compare(text, "source", ignoreCase: true) == 0)
                return "Input";
            if (string.Compare(text, "destination", ignoreCase: true) == 0)
                return "Output";
            return text;
        }
        private List<ContextButton> globalButtons;
        private Dictionary<Type, List<ContextButton>> contextButtons;
        protected override void OnInitialized()
        {
            stateService.StateChange += StateHasChanged;
            globalButtons = new List<ContextButton>()
            {
                new ContextButton()
                {
                    Text = "Remove",
                    DataId = "zonesRemove",
                    Action = async (member) => await RemoveZoneMembers(),
                }
            };
            contextButtons = new Dictionary<Type, List<ContextButton>>()
            {
                { typeof(Source), new List<ContextButton>() },
            };
        }
        private async Task RemoveZoneMembers()
        {
            // Keeps only Zone entries from the shared selection, which may be null.
            var selectedZones = stateService.SelectedZone?.OfType<Shared.Dtos.Zone>().ToList();
            if (SelectedItems is not null && SelectedItems.Count > 0 && selectedZones is not null && selectedZones.Count > 0)
            {
                var commands = new List<ApiCommand>();
                // Builds one release per zone and member pair. For example, two zones and three
                // mappable members give six commands, all sent in one call. Members that do not
                // implement ICommandStringMappable are skipped.
                foreach (var zone in selectedZones)
                {
                    foreach (var member in SelectedItems)
                    {
                        if (member is ICommandStringMappable dataObject)
                            commands.Add(ApiCommandHelpers.Zone(ApiCommand.Create(), zone.Id).Release(dataObject.CommandString.ToString(), member.Id));
                    }
                }
                await apiService.SendCommandAsync(commands);
            }
        }
    }
}
