/*
 * Answers client-side permission questions from two sources: the current user held by ApiService
 * and the groups in DataService.Data.UserGroups. The operation-level CheckAccess allows everything
 * when any group is admin or super. Otherwise it allows a user with AccessAll, or asks a
 * per-command helper that maps Add, Update and Remove to a group flag. A granted result is then
 * narrowed by the object-level CheckAccess overload, which looks the target's Id up in each
 * group's matching id list. The Has and Can methods short-circuit on ApiService.IsAdmin() instead
 * and otherwise test group flags, and nothing is cached between calls.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.Extensions.Localization;
using System.Linq;

namespace Infinity.Client.Services;

public class UserService
{
    /// <summary>
    /// Supplies the current user for CheckAccess and the IsAdmin() check used by the Has and Can
    /// methods.
    /// </summary>
    private ApiService _apiService;
    /// <summary>
    /// Its Data.UserGroups list is read on every call, so each answer follows whatever groups it
    /// holds at that moment.
    /// </summary>
    private DataService _dataService;
    public UserService(ApiService apiService, DataService dataService)
    {
        _apiService = apiService;
        _dataService = dataService;
    }

    /// <summary>
    /// Example: a user without AccessAll, Scene with Update, one group with CanEditScenes true, and
    /// a target scene whose Id is in no group's Scenes list gives true from the helper, then false
    /// from the target check.
    /// </summary>
    public bool CheckAccess(CommandStrings commandString, CommandOperators op, IDataObject? targetObject = null)
    {
        bool result = false;
        var user = _apiService.CurrentUser;

        // This parses as IsAdmin || (IsSuper == true); one admin or super group returns true
        // before the user is looked at, and targetObject is never checked.
        if (_dataService.Data.UserGroups.Any(x => x.IsAdmin || x.IsSuper == true))
        {
            return true;
        }

        // With no current user, result stays false and the call denies, even for the zero command
        // value.
        if (user != null)
        {
            if (user.AccessAll)
            {
                result = true;
            }
            else
            {
                switch (commandString)
                {
                    // default(CommandStrings) is the enum's zero value; that command is allowed
                    // for any user without AccessAll, before the target check.
                    case default(CommandStrings):
                        result = true;
                        break;
                    case CommandStrings.Group:
                        // result is still false when passed in, so each helper returns false for
                        // any operator other than Add, Update or Remove.
                        result = CheckGroupPermissions(op, result);
                        break;
                    case CommandStrings.PartyLine:
                        result = CheckPartyLinePermissions(op, result);
                        break;
                    case CommandStrings.Ifb:
                        result = CheckIfbPermissions(op, result);
                        break;
                    case CommandStrings.VirtualPort:
                        result = CheckVirtualPortPermissions(op, result);
                        break;
                    case CommandStrings.Scene:
                        result = CheckScenePermissions(op, result);
                        break;
                    case CommandStrings.Zone:
                        result = CheckZonePermissions(op, result);
                        break;
                    // Commands without a helper, such as Intercom or Node, stay denied here unless
                    // the user has AccessAll.
                    default:
                        break;
                }
            }
        }

        // The target check only runs on an allowed result, so it can narrow access but never grant
        // it; result is true here, so &= simply takes the overload's answer.
        if (result && targetObject != null)
        {
            result &= CheckAccess(targetObject);
        }

        return result;
    }
    /// <summary>
    /// Reports whether any zone ability exists, as in the four CanXZones methods combined;
    /// comparing with == true makes a null flag count as no permission if the flags are nullable.
    /// </summary>
    public bool HasZones()
    {

        if (!_apiService.IsAdmin())
            return _dataService.Data.UserGroups.Any(x => x.CanAddZones == true 
            || x.CanSetZones == true
            || x.CanEditZones == true
            || x.CanDeleteZones == true);
        return true;
    }
    /// <summary>
    /// Same shape as HasZones, over the four scene flags.
    /// </summary>
    public bool HasScenes()
    {

        if (!_apiService.IsAdmin())
            return _dataService.Data.UserGroups.Any(x => x.CanAddScenes == true
            || x.CanSetScenes == true
            || x.CanEditScenes == true
            || x.CanDeleteScenes == true);
        return true;
    }
    /// <summary>
    /// Snapshotting is gated by CanAddScenes, the same flag as CanAddScene, so the two always
    /// agree.
    /// </summary>
    public bool CanSnapshotScene()
    {
        return _apiService.IsAdmin() ? true : _dataService.Data.UserGroups.Any(x => x.CanAddScenes == true);
    }
    public bool CanEditScene()
    {
        return _apiService.IsAdmin() ? true : _dataService.Data.UserGroups.Any(x => x.CanEditScenes == true);
    }
    public bool CanAddScene()
    {
        return _apiService.IsAdmin() ? true : _dataService.Data.UserGroups.Any(x => x.CanAddScenes == true);
    }
    public bool CanDeleteScene()
    {
        return _apiService.IsAdmin() ? true : _dataService.Data.UserGroups.Any(x => x.CanDeleteScenes == true);
    }
    public bool CanSetScene()
    {
        return _apiService.IsAdmin() ? true : _dataService.Data.UserGroups.Any(x => x.CanSetScenes == true);
    }
    public bool CanEditZones()
    {
        return _apiService.IsAdmin() ? true : _dataService.Data.UserGroups.Any(x => x.CanEditZones == true);
    }
    public bool CanAddZones()
    {
        return _apiService.IsAdmin() ? true : _dataService.Data.UserGroups.Any(x => x.CanAddZones == true);
    }
    public bool CanDeleteZones()
    {
        return _apiService.IsAdmin() ? true : _dataService.Data.UserGroups.Any(x => x.CanDeleteZones == true);
    }
    public bool CanSetZones()
    {
        return _apiService.IsAdmin() ? true : _dataService.Data.UserGroups.Any(x => x.CanSetZones == true);
    }
    /// <summary>
    /// Grants when at least one group lists the target's Id under the list for its command string;
    /// there is no admin or AccessAll shortcut here, so a direct call can deny an admin.
    /// </summary>
    public bool CheckAccess(IDataObject targetObject)
    {
        var result = false;

        // Objects that do not implement ICommandStringMappable carry no command string and are
        // denied.
        if (targetObject is ICommandStringMappable target)
        {
            switch (target.CommandString)
            {
                case CommandStrings.Intercom:
                    // Membership is Id equality within a group's list; one group listing the id is
                    // enough, and an empty UserGroups list denies.
                    result = _dataService.Data.UserGroups.Any(x => x.Intercoms.Any(y => y == targetObject.Id));
                    break;
                case CommandStrings.Node:
                    result = _dataService.Data.UserGroups.Any(x => x.Nodes.Any(y => y == targetObject.Id));
                    break;
                case CommandStrings.Scene:
                    result = _dataService.Data.UserGroups.Any(x => x.Scenes.Any(y => y == targetObject.Id));
                    break;
                case CommandStrings.Zone:
                    result = _dataService.Data.UserGroups.Any(x => x.Zones.Any(y => y == targetObject.Id));
                    break;
                case CommandStrings.Group:
                    result = _dataService.Data.UserGroups.Any(x => x.Groups.Any(y => y == targetObject.Id));
                    break;
                case CommandStrings.Ifb:
                    result = _dataService.Data.UserGroups.Any(x => x.Ifbs.Any(y => y == targetObject.Id));
                    break;
                case CommandStrings.PartyLine:
                    result = _dataService.Data.UserGroups.Any(x => x.Partylines.Any(y => y == targetObject.Id));
                    break;
                case CommandStrings.VirtualPort:
                    result = _dataService.Data.UserGroups.Any(x => x.VirtualPorts.Any(y => y == targetObject.Id));
                    break;
                case CommandStrings.Source:
                    result = _dataService.Data.UserGroups.Any(x => x.Sources.Any(y => y == targetObject.Id));
                    break;
                case CommandStrings.Destination:
                    result = _dataService.Data.UserGroups.Any(x => x.Destinations.Any(y => y == targetObject.Id));
                    break;
                case CommandStrings.GpiPort:
                    result = _dataService.Data.UserGroups.Any(x => x.GpiPorts.Any(y => y == targetObject.Id));
                    break;
                case CommandStrings.GpoPort:
                    result = _dataService.Data.UserGroups.Any(x => x.GpoPorts.Any(y => y == targetObject.Id));
                    break;
                // Any command string without a list here is denied.
                default:
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// Each Check helper returns the incoming result unchanged for an unmapped operator, and
    /// CheckAccess always passes false, so such operators deny.
    /// </summary>
    private bool CheckIfbPermissions(CommandOperators op, bool result)
    {
        switch (op)
        {
            case CommandOperators.Add:
                result = _dataService.Data.UserGroups.Any(x => x.CanAddIfbs == true);
                break;
            case CommandOperators.Update:
                result = _dataService.Data.UserGroups.Any(x => x.CanEditIfbs == true);
                break;
            case CommandOperators.Remove:
                result = _dataService.Data.UserGroups.Any(x => x.CanDeleteIfbs == true);
                break;
            default:
                break;
        }
        return result;
    }
    /// <summary>
    /// Same operator-to-flag mapping as CheckIfbPermissions, over the virtual-port flags.
    /// </summary>
    private bool CheckVirtualPortPermissions(CommandOperators op, bool result)
    {
        switch (op)
        {
            case CommandOperators.Add:
                result = _dataService.Data.UserGroups.Any(x => x.CanAddVirtualPorts == true);
                break;
            case CommandOperators.Update:
                result = _dataService.Data.UserGroups.Any(x => x.CanEditVirtualPorts == true);
                break;
            case CommandOperators.Remove:
                result = _dataService.Data.UserGroups.Any(x => x.CanDeleteVirtualPorts == true);
                break;
            default:
                break;
        }
        return result;
    }
    /// <summary>
    /// Same mapping over the party-line flags; any one group holding the flag is enough.
    /// </summary>
    private bool CheckPartyLinePermissions(CommandOperators op, bool result)
    {
        switch (op)
        {
            case CommandOperators.Add:
                result = _dataService.Data.UserGroups.Any(x => x.CanAddPartylines == true);
                break;
            case CommandOperators.Update:
                result = _dataService.Data.UserGroups.Any(x => x.CanEditPartylines == true);
                break;
            case CommandOperators.Remove:
                result = _dataService.Data.UserGroups.Any(x => x.CanDeletePartylines == true);
                break;
            default:
                break;
        }
        return result;
    }
    /// <summary>
    /// Same mapping over the group flags.
    /// </summary>
    private bool CheckGroupPermissions(CommandOperators op, bool result)
    {
        switch (op)
        {
            case CommandOperators.Add:
                result = _dataService.Data.UserGroups.Any(x => x.CanAddGroups == true);
                break;
            case CommandOperators.Update:
                result = _dataService.Data.UserGroups.Any(x => x.CanEditGroups == true);
                break;
            case CommandOperators.Remove:
                result = _dataService.Data.UserGroups.Any(x => x.CanDeleteGroups == true);
                break;
            default:
                break;
        }
        return result;
    }
    /// <summary>
    /// Reads the same flags as CanAddZones, CanEditZones and CanDeleteZones, though those methods
    /// short-circuit on ApiService.IsAdmin() rather than on the group admin and super flags.
    /// </summary>
    private bool CheckZonePermissions(CommandOperators op, bool result)
    {
        switch (op)
        {
            case CommandOperators.Add:
                result = _dataService.Data.UserGroups.Any(x => x.CanAddZones == true);
                break;
            case CommandOperators.Update:
                result = _dataService.Data.UserGroups.Any(x => x.CanEditZones == true);
                break;
            case CommandOperators.Remove:
                result = _dataService.Data.UserGroups.Any(x => x.CanDeleteZones == true);
                break;
            default:
                break;
        }
        return result;
    }
    /// <summary>
    /// Reads the same flags as CanAddScene, CanEditScene and CanDeleteScene, with the same
    /// difference in how admins are detected.
    /// </summary>
    private bool CheckScenePermissions(CommandOperators op, bool result)
    {
        switch (op)
        {
            case CommandOperators.Add:
                result = _dataService.Data.UserGroups.Any(x => x.CanAddScenes == true);
                break;
            case CommandOperators.Update:
                result = _dataService.Data.UserGroups.Any(x => x.CanEditScenes == true);
                break;
            case CommandOperators.Remove:
                result = _dataService.Data.UserGroups.Any(x => x.CanDeleteScenes == true);
                break;
            default:
                break;
        }
        return result;
    }

}
