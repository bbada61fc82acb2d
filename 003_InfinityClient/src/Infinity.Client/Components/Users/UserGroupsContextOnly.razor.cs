/*
 * Builds the global Add button and the UserGroup context buttons, with no database parameter of
 * its own. Edit opens the edit dialog with the currently selected group passed through
 * DeepCopyByJson. Delete checks dataService.Data so that the sole remaining admin or super group
 * is kept. It then shows a confirmation and, once the user accepts, sends a remove command for the
 * selected group's id and resets the selection.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Infinity.Client.Components.Users
{
    public partial class UserGroupsContextOnly
    {
        [Inject]
        private DialogService dialogService { get; set; }

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        [Inject]
        private DragDropService dragDropService { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private DataService dataService { get; set; }

        /// <summary>
        /// This Add button shows regardless of which group, if any, is selected.
        /// </summary>
        List<ContextButton> globalButtons;

        Dictionary<Type, List<ContextButton>> contextButtons;

        protected override void OnInitialized()
        {
            globalButtons = new List<ContextButton>
            {
                new ContextButton { Text = "Add", DataId = "userGroupsAdd", Action = (x) => { dialogService.ShowDialog(typeof(AddUserGroupDialog)); } },
            };

            // Both buttons ignore their argument x and read stateService.SelectedUserGroup when
            // they are clicked.
            contextButtons = new Dictionary<Type, List<ContextButton>>
            {
                {
                    typeof(Infinity.Shared.Dtos.UserGroup), new List<ContextButton>()
                    {
                        new ContextButton { Text = "Edit", DataId = "groupsEdit", Action = (x) => { dialogService.ShowDialog(typeof(EditUserGroupDialog), "UserGroup", (stateService.SelectedUserGroup as Shared.Dtos.UserGroup)?.DeepCopyByJson()); } },
                        new ContextButton { Text = "Delete", DataId = "groupsDelete", Action = (x) => { DeleteUserGroup(); }, Colour = "dashboard-button-cancel" },
                    }
                },
            };
        }

        private void DeleteUserGroup()
        {
            // A null selection makes the whole delete a no-op.
            if (stateService.SelectedUserGroup != null)
            {
                if (stateService.SelectedUserGroup is Shared.Dtos.UserGroup grp && grp.IsAdmin)
                {
                    // The selected admin group is part of this count. If it is the only admin
                    // group the count is 1, and a message box is shown instead of deleting.
                    if (dataService.Data.UserGroups.Count(x => x.IsAdmin) == 1)
                    {
                        dialogService.ShowMessageBox("User group", "You can't delete the last admin group");
                        return;
                    }
                }

                // This runs only after the admin check passes, so an admin-and-super group is
                // blocked by whichever rule fails first.
                if (stateService.SelectedUserGroup is Shared.Dtos.UserGroup grp2 && grp2.IsSuper)
                {
                    if (dataService.Data.UserGroups.Count(x => x.IsSuper) == 1)
                    {
                        dialogService.ShowMessageBox("User group", "You can't delete the last super user");
                        return;
                    }
                }

                // The confirmation text comes from the areyousuredelete resource with "{i}"
                // replaced.
                dialogService.ShowAreYouSure(localizer[Resource.areyousuredelete].Value.Replace("{i}", "user group"), async () =>
                {
                    // The group id is taken at confirmation time. The selection is nulled after
                    // the command is sent.
                    await apiService.SendCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.UserGroup(ApiCommand.Create(), stateService.SelectedUserGroup.Id)));
                    stateService.SelectedUserGroup = null;
                });
            }
        }
    }
}
