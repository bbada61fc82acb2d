/*
 * Renders a permission panel for one user group as a hand-built Blazor render tree, and turns each
 * toggle click into an update command sent through the API service. The admin and super-user flags
 * decide what is shown. An admin group sees only its admin toggle and a hint. A non-admin super
 * group sees both flag toggles and a hint. Only a group with neither flag sees the six sections of
 * add, edit, delete and set toggles. The fine-grained toggles change the bound group object in
 * place and then send the whole object. The two flag toggles read the group selected in the state
 * service, count flagged groups in the loaded data so the last admin or super group keeps its
 * flag, and send only that one property.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;


namespace Infinity.Client.Components.Users
{
    public class UserGroupOptions : ComponentBase
    {
        /// <summary>
        /// Shared CSS class strings: the wide label is for section titles and the two flag labels,
        /// the narrow one for the per-action labels inside a section.
        /// </summary>
        private const string WideLabelClass = "min-w-[170px] text-left pr-4";
        private const string NarrowLabelClass = "min-w-[50px] text-left pr-4";
        private const string RowClass = "flex flex-row p-1";

        /// <summary>
        /// The group whose options are shown and edited; while it is null the component renders
        /// nothing, and the fine-grained toggles write straight into this instance.
        /// </summary>
        [Parameter] public Shared.Dtos.UserGroup? UserGroup { get; set; }

        [Inject] private DialogService dialogService { get; set; } = null!;
        [Inject] private ApiService? apiService { get; set; }
        [Inject] private DataService? dataService { get; set; }
        [Inject] private StateService? stateService { get; set; }
        [Inject] private IStringLocalizer<Resource>? localizer { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (UserGroup == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "h-[260px] flex flex-col");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "bg-dashboard-area-titlebar h-[30px] pl-1 rounded-tr-md flex flex-row");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "flex grow");
            builder.AddContent(6, UserGroup.Name);
            builder.AddContent(7, " ");
            builder.AddContent(8, Localize(Resource.options));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "h-full w-full place-items-start pt-2");

            // The admin toggle is drawn for every non-null group; its value decides whether
            // anything below it appears.
            AddToggle(builder, 11, "Is Admin", WideLabelClass, UserGroup.IsAdmin, IsAdminClick);

            if (!UserGroup.IsAdmin)
            {
                AddToggle(builder, 12, "Is Super User", WideLabelClass, UserGroup.IsSuper, IsSuperUserClick);

                if (!UserGroup.IsSuper)
                {
                    // Each tuple holds a label, the current flag value shown by the toggle, and a
                    // closure that flips the same flag on the group and then sends it; the tuple
                    // order is the order of toggles in the row.
                    AddSection(builder, 13, Localize(Resource.groups),
                        (Localize(Resource.add), UserGroup.CanAddGroups, Toggle(g => g.CanAddGroups = !g.CanAddGroups)),
                        (Localize(Resource.edit), UserGroup.CanEditGroups, Toggle(g => g.CanEditGroups = !g.CanEditGroups)),
                        (Localize(Resource.delete), UserGroup.CanDeleteGroups, Toggle(g => g.CanDeleteGroups = !g.CanDeleteGroups)));

                    AddSection(builder, 14, Localize(Resource.partylines),
                        (Localize(Resource.add), UserGroup.CanAddPartylines, Toggle(g => g.CanAddPartylines = !g.CanAddPartylines)),
                        (Localize(Resource.edit), UserGroup.CanEditPartylines, Toggle(g => g.CanEditPartylines = !g.CanEditPartylines)),
                        (Localize(Resource.delete), UserGroup.CanDeletePartylines, Toggle(g => g.CanDeletePartylines = !g.CanDeletePartylines)));

                    AddSection(builder, 15, Localize(Resource.ifbs),
                        (Localize(Resource.add), UserGroup.CanAddIfbs, Toggle(g => g.CanAddIfbs = !g.CanAddIfbs)),
                        (Localize(Resource.edit), UserGroup.CanEditIfbs, Toggle(g => g.CanEditIfbs = !g.CanEditIfbs)),
                        (Localize(Resource.delete), UserGroup.CanDeleteIfbs, Toggle(g => g.CanDeleteIfbs = !g.CanDeleteIfbs)));

                    AddSection(builder, 16, "Virtual Ports",
                        (Localize(Resource.add), UserGroup.CanAddVirtualPorts, Toggle(g => g.CanAddVirtualPorts = !g.CanAddVirtualPorts)),
                        (Localize(Resource.edit), UserGroup.CanEditVirtualPorts, Toggle(g => g.CanEditVirtualPorts = !g.CanEditVirtualPorts)),
                        (Localize(Resource.delete), UserGroup.CanDeleteVirtualPorts, Toggle(g => g.CanDeleteVirtualPorts = !g.CanDeleteVirtualPorts)));

                    // Scenes and zones carry a fourth Set permission after add, edit and delete.
                    AddSection(builder, 17, "Scenes",
                        (Localize(Resource.add), UserGroup.CanAddScenes, Toggle(g => g.CanAddScenes = !g.CanAddScenes)),
                        (Localize(Resource.edit), UserGroup.CanEditScenes, Toggle(g => g.CanEditScenes = !g.CanEditScenes)),
                        (Localize(Resource.delete), UserGroup.CanDeleteScenes, Toggle(g => g.CanDeleteScenes = !g.CanDeleteScenes)),
                        ("Set", UserGroup.CanSetScenes, Toggle(g => g.CanSetScenes = !g.CanSetScenes)));

                    AddSection(builder, 18, "Zones",
                        (Localize(Resource.add), UserGroup.CanAddZones, Toggle(g => g.CanAddZones = !g.CanAddZones)),
                        (Localize(Resource.edit), UserGroup.CanEditZones, Toggle(g => g.CanEditZones = !g.CanEditZones)),
                        (Localize(Resource.delete), UserGroup.CanDeleteZones, Toggle(g => g.CanDeleteZones = !g.CanDeleteZones)),
                        ("Set", UserGroup.CanSetZones, Toggle(g => g.CanSetZones = !g.CanSetZones)));
                }
                else
                {
                    builder.AddMarkupContent(19, "<div class=\"flex flex-row p-1\"><label class=\"min-w-[170px] text-left pr-4\">Disable super user to see more granular options.</label></div>");
                }
            }
            else
            {
                builder.AddMarkupContent(20, "<div class=\"flex flex-row p-1\"><label class=\"min-w-[170px] text-left pr-4\">Disable admin to see more granular options.</label></div>");
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private string Localize(string key)
        {
            // Looks up the resource string for the key through the injected localizer and returns
            // its text.
            return localizer![key].Value;
        }

        /// <summary>
        /// Turns a property change into a click handler: the change is applied to the current group
        /// object first, then OptionClicked sends that already-changed object, so the update
        /// carries the new value.
        /// </summary>
        private Func<Task> Toggle(Action<Shared.Dtos.UserGroup> change)
        {
            return async () =>
            {
                change(UserGroup!);
                await OptionClicked();
            };
        }

        private void AddToggle(RenderTreeBuilder builder, int sequence, string label, string labelClass, bool value, Func<Task> onClick)
        {
            // The region gives this helper its own sequence space, so the fixed numbers 0 to 8
            // inside it can repeat across calls without colliding with the caller's numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", RowClass);
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", labelClass);
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenComponent<ToggleButton>(5);
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "AutoToggle", false);
            // Creating the callback with this component as receiver makes Blazor re-render the
            // component after the handler's task completes.
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create(this, onClick));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws one row: the section title in a wide label, then a narrow-labelled toggle for each
        /// option tuple in the order given.
        /// </summary>
        private void AddSection(RenderTreeBuilder builder, int sequence, string title, params (string Label, bool Value, Func<Task> OnClick)[] options)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", RowClass);
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", WideLabelClass);
            builder.AddContent(4, title);
            builder.CloseElement();

            foreach (var option in options)
            {
                // Each option opens its own nested region at sequence 5 inside this section's
                // region.
                AddToggle(builder, 5, option.Label, NarrowLabelClass, option.Value, option.OnClick);
            }

            builder.CloseElement();
            builder.CloseRegion();
        }

        private async Task IsAdminClick()
        {
            // Reads the group from the state service's selection rather than the UserGroup
            // parameter; if the selection is not a UserGroup, the cast yields null and the click
            // does nothing.
            Shared.Dtos.UserGroup? value = stateService!.SelectedUserGroup as Shared.Dtos.UserGroup;

            if (value != null)
            {
                int admins = dataService!.Data.UserGroups.Count(x => x.IsAdmin == true);
                bool isAdmin = !value.IsAdmin;

                // Because | binds tighter than ||, this passes when more than one admin exists or
                // when the group is not admin yet; isAdmin and !value.IsAdmin are the same test.
                // Example: with one admin and this group being it, the test is false | false ||
                // false, so the message box is shown. With two admins, IsAdmin=false is sent.
                if (admins > 1 | isAdmin == true || !value.IsAdmin)
                {
                    // Builds an update command for the group id that carries only the IsAdmin
                    // parameter with the new value.
                    await apiService!.SendCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Update(ApiCommandHelpers.UserGroup(ApiCommand.Create(), value.Id)), "IsAdmin", isAdmin));
                }
                else
                {
                    dialogService!.ShowMessageBox("Api Message", "You can't disable the last admin account");
                }
            }
        }

        private async Task IsSuperUserClick()
        {
            Shared.Dtos.UserGroup? value = stateService!.SelectedUserGroup as Shared.Dtos.UserGroup;

            if (value != null)
            {
                int supers = dataService!.Data.UserGroups.Count(x => x.IsSuper == true);
                bool isSuper = !value.IsSuper;

                // Same rule as the admin toggle: turning the flag on is always sent, and turning
                // it off is sent only when another super group remains.
                if (supers > 1 | isSuper == true || !value.IsSuper)
                {
                    await apiService!.SendCommandAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Update(ApiCommandHelpers.UserGroup(ApiCommand.Create(), value.Id)), "IsSuper", isSuper));
                }
                else
                {
                    dialogService!.ShowMessageBox("Api Message", "You can't disable the last super user account");
                }
            }
        }

        private async Task OptionClicked()
        {
            if (UserGroup != null)
            {
                // Sends an update for this group's id with the whole object as payload, so every
                // flag on it, including the one just toggled, goes in one command.
                await apiService!.SendCommandAsync(ApiCommandHelpers.Update(ApiCommandHelpers.UserGroup(ApiCommand.Create(), UserGroup.Id), UserGroup));
            }
        }
    }
}
