/*
 * Generic extension methods that command processors use to add, update, query and remove data
 * objects in an in-memory List<T> in response to an ICommand. Each public method checks at runtime
 * whether T implements ISceneMember; if it does, lookups match on both Id and SceneId, otherwise
 * on Id alone. Adding builds the object from the command, validates it and appends it, then may
 * send Adopt commands through the pipeline for the current user's groups. Removing may send
 * matching Release commands. Querying sends one Query reply per matching object back to the
 * requesting origin and reports whether any were sent.
 */
using Infinity.Server.Services.CommandPipeline.CommandProcessors;
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using System.Linq;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

public static class CommandProcessorHelpers
{
    /// <summary>
    /// Returns the new object, or default when the command Id is empty, a matching object already
    /// exists, construction yields null, or ErrorCheck reports an error. The list is changed before
    /// group adoption runs, so the object is already stored when the Adopt commands execute.
    /// </summary>
    public static async Task<T?> PerformAdd<T>(this List<T> list, ICommand command, CommandPipelineService commandPipelineService, DataService dataService, SecurityService securityService) where T : IDataObject, ICommandStringMappable
    {
        // results starts as default and is handed to the helpers, which return it unchanged when
        // nothing is added.
        T results = default;
        if (typeof(ISceneMember).IsAssignableFrom(typeof(T)))
            results = AddISceneMember(list, command, results);
        else
            results = AddNonSceneMember(list, command, results);
        // Group adoption needs an identified user; commands without CurrentUser or with an empty
        // user Id only add the object.
        if (command.CurrentUser != null && !string.IsNullOrEmpty(command.CurrentUser.Id) && results != null)
            await AdoptGroupIntoUserGroups(command, dataService, securityService, commandPipelineService, results);
        return results;
    }

    private static async Task AdoptGroupIntoUserGroups<T>(ICommand command, DataService dataService, SecurityService securityService, CommandPipelineService commandPipelineService, T newObject) where T : IDataObject, ICommandStringMappable
    {
        // Copies the incoming command with the operator swapped to Update and asks the security
        // service whether that would be authorized; the other fields are copied so the check sees
        // the same user, command string and parameters.
        var canUpdate = securityService.IsAuthorized(new ApiCommand { Id = command.Id, CommandOperator = CommandOperators.Update, CommandString = command.CommandString, Origin = command.Origin, CurrentUser = command.CurrentUser, Parameters = command.Parameters, IsTransactionCommand = command.IsTransactionCommand, Meta = command.Meta, HasError = command.HasError, RequiresDataRefresh = command.RequiresDataRefresh, SupressBroadcast = command.SupressBroadcast });
        // Adoption runs only when that Update check returns false and a user id is present.
        if (!canUpdate && !string.IsNullOrEmpty(command.CurrentUser?.Id))
        {
            // ToHashSet collapses repeated group entries, so each group receives one Adopt
            // command.
            var existingGroups = dataService.Data.UserGroups.GetUserGroupsByUserId(command.CurrentUser.Id).ToHashSet();
            if (existingGroups != null && existingGroups.Count > 0)
                foreach (var g in existingGroups)
                    if (g != null && !string.IsNullOrEmpty(g.Id) && newObject != null && !string.IsNullOrEmpty(newObject.Id))
                        await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.UserGroup(ApiCommand.Create(), g.Id), typeof(T).Name, newObject.Id), command.Origin);
        }
    }

    private static T? AddNonSceneMember<T>(List<T> list, ICommand command, T? results) where T : IDataObject, ICommandStringMappable
    {
        var id = command.Id;
        if (!string.IsNullOrEmpty(id))
        {
            // An existing object with the same Id makes the add a no-op: it is not updated and
            // results is returned as passed in.
            var obj = list.FirstOrDefault(x => x.Id == id);
            if (obj == null)
            {
                // Activator.CreateInstance needs T to have a public constructor that takes the
                // command; without one it throws MissingMethodException.
                obj = (T?)Activator.CreateInstance(typeof(T), new object[] { command });
                // ErrorCheck returning true marks the command as invalid, so the new instance is
                // discarded and the list is left unchanged.
                if (obj != null && !obj.ErrorCheck(command))
                {
                    obj.From(command);
                    list.Add(obj);
                    results = obj;
                }
            }
        }

        return results;
    }

    private static T? AddISceneMember<T>(List<T> list, ICommand command, T? results) where T : IDataObject, ICommandStringMappable
    {
        var id = command.Id;
        // With SceneId in the key, two entries may share an Id when their scenes differ, e.g. Id
        // "a" in scene "1" and Id "a" in scene "2" are separate objects; a null SceneId parameter
        // matches only members whose SceneId is null.
        var sceneId = command.GetParameter<string>("SceneId");
        if (!string.IsNullOrEmpty(id))
        {
            // PerformAdd routes here only when T implements ISceneMember, so the cast succeeds for
            // every element.
            var obj = list.FirstOrDefault(x => x.Id == id && ((ISceneMember)x).SceneId == sceneId);
            if (obj == null)
            {
                obj = (T?)Activator.CreateInstance(typeof(T), new object[] { command });
                if (obj != null && !obj.ErrorCheck(command))
                {
                    obj.From(command);
                    list.Add(obj);
                    results = obj;
                }
            }
        }

        return results;
    }

    /// <summary>
    /// The id is taken from the argument, not from the command. Returns the updated object, or
    /// default when the id is empty or nothing matches; it never creates an object.
    /// </summary>
    public static T? PerformUpdate<T>(this List<T> list, string? id, ICommand command) where T : IDataObject, ICommandStringMappable
    {
        T results = default;
        if (typeof(ISceneMember).IsAssignableFrom(typeof(T)))
            results = UpdateSceneMember(list, id, command, results);
        else
            results = UpdateNonSceneMember(list, id, command, results);
        return results;
    }

    private static T? UpdateNonSceneMember<T>(List<T> list, string? id, ICommand command, T? results) where T : IDataObject, ICommandStringMappable
    {
        if (!string.IsNullOrEmpty(id))
        {
            var obj = list.FirstOrDefault(x => x.Id == id);
            if (obj != null)
            {
                // From overwrites the stored instance in place, so any other reference to that
                // object sees the new values.
                obj.From(command);
                results = obj;
            }
        }

        return results;
    }

    private static T? UpdateSceneMember<T>(List<T> list, string? id, ICommand command, T? results) where T : IDataObject, ICommandStringMappable
    {
        if (!string.IsNullOrEmpty(id))
        {
            // The id comes from the argument but the scene comes from the command's "SceneId"
            // parameter.
            var sceneId = command.GetParameter<string>("SceneId");
            var obj = list.FirstOrDefault(x => x.Id == id && ((ISceneMember)x).SceneId == sceneId);
            if (obj != null)
            {
                obj.From(command);
                results = obj;
            }
        }

        return results;
    }

    /// <summary>
    /// Returns true when at least one reply was sent; sceneId is only used when T is a scene
    /// member.
    /// </summary>
    public static async Task<bool> PerformQueryAsync<T>(this List<T> list, string? id, string? sceneId, InfinityApiService apiService, string origin) where T : IDataObject, ICommandStringMappable
    {
        bool results = false;
        if (typeof(ISceneMember).IsAssignableFrom(typeof(T)))
            results = await QuerySceneMember(list, id, sceneId, apiService, origin, results);
        else
            results = await QueryNonSceneMember(list, id, apiService, origin, results);
        return results;
    }

    private static async Task<bool> QueryNonSceneMember<T>(List<T> list, string? id, InfinityApiService apiService, string origin, bool results) where T : IDataObject, ICommandStringMappable
    {
        // An empty id means every object in the list is sent.
        if (!string.IsNullOrEmpty(id))
            results = await QueryNonSceneMemberById(list, id, apiService, origin, results);
        else
            results = await QueryNonSceneMemberAll(list, apiService, origin, results);
        return results;
    }

    private static async Task<bool> QueryNonSceneMemberAll<T>(List<T> list, InfinityApiService apiService, string origin, bool results) where T : IDataObject, ICommandStringMappable
    {
        foreach (var obj in list)
        {
            // Builds a fresh command carrying the object's command string and Id, marks it as a
            // Query, fills its parameters from the object through ExtractParas, and replies only
            // to the requesting origin.
            await apiService.ReplyAsync(ApiCommandHelpers.ExtractParas(ApiCommandHelpers.Query(ApiCommandHelpers.CommandString(ApiCommand.Create(), obj.CommandString, obj.Id)), obj), origin);
            results = true;
        }

        return results;
    }

    private static async Task<bool> QueryNonSceneMemberById<T>(List<T> list, string? id, InfinityApiService apiService, string origin, bool results) where T : IDataObject, ICommandStringMappable
    {
        var obj = list.FirstOrDefault(x => x.Id == id);
        if (obj != null)
        {
            await apiService.ReplyAsync(ApiCommandHelpers.ExtractParas(ApiCommandHelpers.Query(ApiCommandHelpers.CommandString(ApiCommand.Create(), obj.CommandString, obj.Id)), obj), origin);
            results = true;
        }

        return results;
    }

    private static async Task<bool> QuerySceneMember<T>(List<T> list, string? id, string? scene, InfinityApiService apiService, string origin, bool results) where T : IDataObject, ICommandStringMappable
    {
        // "*" is treated like no id: id "*" with scene "5" sends every member of scene 5, and id
        // "*" with no scene sends the whole list.
        if (!string.IsNullOrEmpty(id) && id != "*")
            results = await QuerySceneMemberById(list, id, scene, apiService, origin, results);
        else if (!string.IsNullOrEmpty(scene))
            results = await QuerySceneMemberByScene(list, scene, apiService, origin, results);
        else
            results = await QuerySceneMemberAll(list, apiService, origin, results);
        return results;
    }

    private static async Task<bool> QuerySceneMemberAll<T>(List<T> list, InfinityApiService apiService, string origin, bool results) where T : IDataObject, ICommandStringMappable
    {
        foreach (var obj in list)
        {
            await apiService.ReplyAsync(ApiCommandHelpers.ExtractParas(ApiCommandHelpers.Query(ApiCommandHelpers.CommandString(ApiCommand.Create(), obj.CommandString, obj.Id)), obj), origin);
            results = true;
        }

        return results;
    }

    private static async Task<bool> QuerySceneMemberByScene<T>(List<T> list, string? scene, InfinityApiService apiService, string origin, bool results) where T : IDataObject, ICommandStringMappable
    {
        // Where is evaluated lazily and never returns null; the filter runs as the loop
        // enumerates.
        var objs = list.Where(x => ((ISceneMember)x).SceneId == scene);
        if (objs != null)
            foreach (var obj in objs)
            {
                await apiService.ReplyAsync(ApiCommandHelpers.ExtractParas(ApiCommandHelpers.Query(ApiCommandHelpers.CommandString(ApiCommand.Create(), obj.CommandString, obj.Id)), obj), origin);
                results = true;
            }

        return results;
    }

    private static async Task<bool> QuerySceneMemberById<T>(List<T> list, string? id, string? scene, InfinityApiService apiService, string origin, bool results) where T : IDataObject, ICommandStringMappable
    {
        // Both Id and scene must match; with a null scene only members whose SceneId is null are
        // found.
        var obj = list.FirstOrDefault(x => x.Id == id && ((ISceneMember)x).SceneId == scene);
        if (obj != null)
        {
            await apiService.ReplyAsync(ApiCommandHelpers.ExtractParas(ApiCommandHelpers.Query(ApiCommandHelpers.CommandString(ApiCommand.Create(), obj.CommandString, obj.Id)), obj), origin);
            results = true;
        }

        return results;
    }

    /// <summary>
    /// Returns whether an object was removed; an empty id returns false without touching the list.
    /// Release from user groups needs a removed object, an identified user and a command string
    /// other than Security.
    /// </summary>
    public static async Task<bool> PerformRemove<T>(this List<T> list, string? id, string? sceneId, ICommand command, CommandPipelineService commandPipelineService, DataService dataService, SecurityService securityService) where T : IDataObject
    {
        (bool Success, T? Value) results = (false, default);
        if (!string.IsNullOrEmpty(id))
        {
            if (typeof(ISceneMember).IsAssignableFrom(typeof(T)))
                results = RemoveSceneMember(list, id, sceneId);
            else
                results = RemoveNonSceneMember(list, id);

            if (command.CurrentUser != null && !string.IsNullOrEmpty(command.CurrentUser.Id) && results.Value != null && command.CommandString != CommandStrings.Security)
                await ReleaseGroupFromUserGroups(command, dataService, securityService, commandPipelineService, results.Value);
        }
        return results.Success;
    }

    private static async Task ReleaseGroupFromUserGroups<T>(ICommand command, DataService dataService, SecurityService securityService, CommandPipelineService commandPipelineService, T removedObject) where T : IDataObject
    {
        // Same Update authorization check as used when adopting, built by copying the command with
        // the operator replaced.
        var canUpdate = securityService.IsAuthorized(new ApiCommand { Id = command.Id, CommandOperator = CommandOperators.Update, CommandString = command.CommandString, Origin = command.Origin, CurrentUser = command.CurrentUser, Parameters = command.Parameters, IsTransactionCommand = command.IsTransactionCommand, Meta = command.Meta, HasError = command.HasError, RequiresDataRefresh = command.RequiresDataRefresh, SupressBroadcast = command.SupressBroadcast });
        // Release runs only when that Update check returns true and a user id is present.
        if (canUpdate && !string.IsNullOrEmpty(command.CurrentUser?.Id))
        {
            var existingGroups = dataService.Data.UserGroups.GetUserGroupsByUserId(command.CurrentUser.Id).ToHashSet();
            if (existingGroups != null && existingGroups.Count > 0)
                foreach (var g in existingGroups)
                    if (g != null && !string.IsNullOrEmpty(g.Id) && removedObject != null && !string.IsNullOrEmpty(removedObject.Id))
                        await commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.UserGroup(ApiCommand.Create(), g.Id), typeof(T).Name, removedObject.Id), command.Origin);
        }
    }

    private static (bool Success, T? removedObject) RemoveNonSceneMember<T>(List<T> list, string? id) where T : IDataObject
    {
        bool success = false;
        // Only the first object with this Id is found and removed; a second entry with the same Id
        // stays in the list.
        var obj = list.FirstOrDefault(x => x.Id == id);
        if (obj != null)
        {
            list.Remove(obj);
            success = true;
        }
        // When nothing matches, obj is null, so the caller receives (false, null) and skips the
        // release.
        return (success, obj);
    }

    private static (bool Success, T? removedObject) RemoveSceneMember<T>(List<T> list, string? id, string? sceneId) where T : IDataObject
    {
        bool success = false;
        var obj = list.FirstOrDefault(x => x.Id == id && ((ISceneMember)x).SceneId == sceneId);
        if (obj != null)
        {
            list.Remove(obj);
            success = true;
        }
        return (success, obj);
    }
}
