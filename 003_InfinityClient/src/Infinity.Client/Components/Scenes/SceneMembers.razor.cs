/*
 * Renders the members of the zones currently selected in StateService, grouped under a heading per
 * member command string, and acts as a drop target for adding members. Each render rebuilds the
 * grouping: it resolves every ZoneMember to a data object through DataService, then draws one tile
 * per object. Clicking a tile stores it in SelectedItem, which drives both the highlighted tile
 * and the ContextButtons panel on the right. Dropping a dragged item sends one adopt command per
 * selected zone through ApiService. OnInitialized must run before the first render so the button
 * lists passed to ContextButtons exist.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components.Scenes
{
    public class SceneMembers : ComponentBase
    {
        [Parameter] public Data Database { get; set; }
        [Parameter] public string Class { get; set; }

        [Inject] private IStringLocalizer<Resource> localizer { get; set; }

        [Inject] private ApiService apiService { get; set; }
        [Inject] private DragDropService dragDropService { get; set; }
        [Inject] private StateService stateService { get; set; }
        [Inject] private DataService dataService { get; set; }

        /// <summary>
        /// Set only by a tile click and kept across renders, so it can still hold an object that no
        /// longer appears among the selected zones' members; it stays null until the first click.
        /// </summary>
        public IDataObject? SelectedItem { get; set; }

        /// <summary>
        /// Builds the member grouping first and the markup second; when no zone is selected nothing
        /// at all is rendered, including the drop target.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            List<IDataObject>? selected = stateService.SelectedZone;
            // OfType drops any selected object that is not a Zone; the result is null only when
            // SelectedZone itself is null.
            List<Zone>? selectedZones = selected?.OfType<Zone>().ToList();
            // Keyed by the member's CommandString text; a member listed in two selected zones is
            // added to its group twice.
            Dictionary<string, List<IDataObject>> members = new Dictionary<string, List<IDataObject>>();

            if (selectedZones != null)
            {
                foreach (Zone zone in selectedZones)
                {
                    if (zone.Members != null)
                    {
                        foreach (ZoneMember member in zone.Members)
                        {
                            // Members that do not resolve to a loaded object are skipped, so a
                            // group key is only created once at least one member of that type
                            // resolves.
                            IDataObject? data = dataService.Data.GetObjectByCommandStringId(member.MemberId, member.CommandString);

                            if (data != null)
                            {
                                string type = member.CommandString.ToString();
                                if (!members.ContainsKey(type))
                                {
                                    members.Add(type, new List<IDataObject>());
                                }
                                members[type].Add(data);
                            }

                        }
                    }
                }
            }

            // Requires at least one Zone, not just a non-null list, because a selection holding
            // only non-zone objects yields an empty list.
            if (selectedZones != null && selectedZones.Count > 0)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "flex flex-row h-full");
                // The ondrop handler below routes drops on this container to OnDrop.
                __builder.AddAttribute(2, "dropzone", "candrop");
                __builder.AddAttribute(3, "ondrop", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.DragEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.DragEventArgs>(this, OnDrop)));
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "flex grow flex-col overflow-y-scroll");
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "bg-dashboard-area-titlebar h-[30px] pl-1 rounded-tr-md flex flex-row");
                __builder.OpenElement(8, "span");
                __builder.AddAttribute(9, "class", "flex grow");

                // One zone shows its name followed by the localized members text; for example
                // three selected zones show "Multiple zones selected (3)" instead.
                if (selectedZones.Count == 1)
                {
                    __builder.AddContent(10, selectedZones[0].Name);
                    __builder.AddContent(11, (string)localizer[Resource.members]);
                }
                else
                {
                    __builder.AddContent(12, $"Multiple zones selected ({(object)selectedZones.Count})");
                }

                __builder.CloseElement();
                __builder.CloseElement();

                // With no resolvable members the localized drag hint is shown in place of the
                // groups.
                if(members.Any())
                {
                    foreach (var d in members)
                    {
                        // Each group gets a heading row with its key and a divider, followed by a
                        // wrapping container of tiles.
                        __builder.OpenElement(13, "div");
                        __builder.AddAttribute(14, "class", "flex flex-row items-end m-2");
                        __builder.OpenElement(15, "span");
                        __builder.AddContent(16, (object)d.Key);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(17, "\n                        <div class=\"bg-gradient-to-r from-dashboard-item to-transparent m-2 flex flex-grow h-0.5\"></div>");
                        __builder.CloseElement();
                        __builder.OpenElement(18, "div");
                        __builder.AddAttribute(19, "class", "m-2 flex flex-wrap content-start gap-1 p-1");


                        foreach (IDataObject member in d.Value)
                        {
                            __builder.OpenElement(20, "div");
                            // The lambda captures this iteration's member, so each tile selects
                            // its own object when clicked.
                            __builder.AddAttribute(21, "onclick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs e) =>
                            {
                                SelectedItem = member;
                            })));
                            __builder.OpenComponent<DtoVisualizer>(22);
                            __builder.AddComponentParameter(23, "Data", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IDataObject>(member));
                            // Reference comparison, so a tile is highlighted only when
                            // SelectedItem is that exact object instance.
                            __builder.AddComponentParameter(24, "IsSelected", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>((object)SelectedItem == member));
                            __builder.CloseComponent();
                            __builder.CloseElement();
                        }

                        __builder.CloseElement();
                    }

                    __builder.AddMarkupContent(25, "<br>");
                }
                else
                {
                    __builder.OpenElement(26, "div");
                    __builder.AddAttribute(27, "class", "h-full w-full flex place-items-center justify-center");
                    __builder.OpenElement(28, "span");
                    __builder.AddContent(29, (string)localizer[Resource.dragitemshere]);
                    __builder.CloseElement();
                    __builder.CloseElement();

                }

                __builder.CloseElement();
                __builder.AddMarkupContent(30, "\n\n        ");
                __builder.OpenElement(31, "div");
                __builder.AddAttribute(32, "class", "p-1");
                __builder.OpenComponent<ContextButtons>(33);
                // SelectedItem may be null here before any tile has been clicked.
                __builder.AddComponentParameter(34, "Data", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IDataObject>(SelectedItem));
                __builder.AddComponentParameter(35, "Buttons", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Dictionary<Type, List<ContextButton>>>(contextButtons));
                __builder.AddComponentParameter(36, "GlobalButtons", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<ContextButton>>(globalButtons));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        private List<ContextButton> globalButtons;
        private Dictionary<Type, List<ContextButton>> contextButtons;

        /// <summary>
        /// Runs once per component instance; the same list and dictionary objects are handed to
        /// ContextButtons on every render.
        /// </summary>
        protected override void OnInitialized()
        {
            // The only global button, shown regardless of the selected item's type.
            globalButtons = new List<ContextButton>()
            {
                new ContextButton()
                {
                    Text = "Remove",
                    DataId = "sceneMemebersRemove"
                }
            };
            // Source is mapped to an empty list, so it adds no type-specific buttons.
            contextButtons = new Dictionary<Type, List<ContextButton>>()
            {
                { typeof(Source), new List<ContextButton>() }
            };
        }

        /// <summary>
        /// Handles a drop by adopting the dragged item into every selected zone that has an Id.
        /// </summary>
        protected async Task OnDrop(DragEventArgs e)
        {
            // Called before any check, so the drag is marked handled even when the drop ends up
            // doing nothing.
            dragDropService.Handled();

            List<IDataObject>? selected = stateService.SelectedZone;
            List<Zone>? selectedZones = selected?.OfType<Zone>().ToList();

            if (selectedZones != null && selectedZones.Count > 0)
            {
                IDataObject? draggedItem = dragDropService.DraggedItem;

                if (draggedItem != null)
                {

                    // A dragged item without an Id is ignored, since the adopt command needs it.
                    if (!string.IsNullOrEmpty(draggedItem.Id))
                    {
                        foreach (var zone in selectedZones)
                        {
                            if (!string.IsNullOrEmpty(zone.Id))
                            {
                                // Commands are awaited one zone at a time; an exception from one
                                // call ends the loop and the remaining zones are not sent.
                                await AssignMember(zone.Id, draggedItem);
                            }
                        }
                    }
                }
            }
        }

        private async Task AssignMember(string zoneId, IDataObject member)
        {
            // Uses the runtime type name of the member, so dropping a Source object sends "Source"
            // as the adopted type together with its Id.
            await apiService.SendCommandAsync(ApiCommand.Create().Zone(zoneId).Adopt(member.GetType().Name, member.Id));
        }
    }
}
