using System.Reflection;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Microsoft.AspNetCore.SignalR;
using Xunit;

namespace Infinity.Tests.Security;

public class SecurityTests : PipelineTestBase
{
    private static ApiCommand AddUser(string username)
    {
        var salt = PasswordHashing.GenerateSalt();
        var user = new User { Username = username, Password = PasswordHashing.Hash("secret", salt), Salt = salt };
        return ApiCommandHelpers.User(ApiCommand.Create()).Add(user);
    }

    private async Task<UserGroup> AddUserGroupAsync(string id, params (string key, object value)[] permissions)
    {
        await SendAsync(ApiCommand.Create().UserGroup(id).Add().AddParameters(("Name", id)));
        await SendAsync(ApiCommand.Create().UserGroup(id).Update().AddParameters(permissions));
        return Data.UserGroups.GetUserGroup(id);
    }

    [Fact]
    public async Task AddedUserKeepsTheHashedPasswordAndEditsAndRemovalReachData()
    {
        var command = await SendAsync(AddUser("operator"));
        var user = Data.Users.GetUserByUsername("operator");
        Assert.False(command.HasError);
        Assert.Equal(PasswordHashing.Hash("secret", user.Salt), user.Password);

        user.IsLockedOut = true;
        await SendAsync(ApiCommand.Create().User(user.Id).Update().AddParameters(("IsLockedOut", false), ("LoginAttempts", 0), ("FullName", "Op")));
        Assert.False(user.IsLockedOut);
        Assert.Equal("Op", user.FullName);

        var group = await AddUserGroupAsync("ug1");
        await SendAsync(ApiCommand.Create().UserGroup("ug1").Adopt(nameof(User), user.Id));
        Assert.Contains(user.Id, group.Users);
        await SendAsync(ApiCommand.Create().User(user.Id).Remove());
        Assert.Null(Data.Users.GetUser(user.Id));
        Assert.DoesNotContain(user.Id, group.Users);
    }

    [Fact]
    public async Task DuplicateOrEmptyUsernameIsRefused()
    {
        await SendAsync(AddUser("operator"));

        var duplicate = await SendAsync(AddUser("OPERATOR"));
        var empty = await SendAsync(AddUser(""));

        Assert.True(duplicate.HasError);
        Assert.True(empty.HasError);
        Assert.Equal(2, Data.Users.Count);
    }

    [Fact]
    public async Task UserGroupTakesPermissionsMembersAndDevicesAndIsRemoved()
    {
        await SendAsync(ApiCommand.Create().Group("g1").Add().AddParameters(("Name", "Studio")));
        var group = await AddUserGroupAsync("ug1", ("CanAddGroups", true), ("CanSetScenes", true));

        await SendAsync(ApiCommand.Create().UserGroup("ug1").Adopt(nameof(User), Admin.Id));
        await SendAsync(ApiCommand.Create().UserGroup("ug1").Adopt(nameof(Group), "g1"));

        Assert.True(group.CanAddGroups && group.CanSetScenes && !group.CanAddZones);
        Assert.Equal([Admin.Id], group.Users);
        Assert.Equal(["g1"], group.Groups);
        await SendAsync(ApiCommand.Create().UserGroup("ug1").Remove());
        Assert.Null(Data.UserGroups.GetUserGroup("ug1"));
    }

    [Fact]
    public async Task NonAdminMaySendOnlyWhatTheirGroupsAllow()
    {
        await SendAsync(AddUser("operator"));
        var user = Data.Users.GetUserByUsername("operator");
        var group = await AddUserGroupAsync("ug1");
        await SendAsync(ApiCommand.Create().UserGroup("ug1").Adopt(nameof(User), user.Id));

        var refused = await SendAsync(ApiCommand.Create().Group("g1").Add().AddParameters(("Name", "Studio")), user);
        Assert.True(refused.HasError);
        Assert.Empty(Data.Groups);
        Assert.True((await SendAsync(ApiCommand.Create().System("SETSCENE").AddParameter("SCENE", "s1"), user)).HasError);

        group.CanAddGroups = true;
        var allowed = await SendAsync(ApiCommand.Create().Group("g1").Add().AddParameters(("Name", "Studio")), user);
        Assert.False(allowed.HasError);
        Assert.Contains(Data.Groups, x => x.Id == "g1");
    }


    /// <summary>Stands for the hub's clients: its Caller records what is sent to it.</summary>
    public class Clients : DispatchProxy
    {
        public List<object> Sent;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "get_Caller")
            {
                var caller = Create<ISingleClientProxy, Clients>();
                ((Clients)(object)caller).Sent = Sent;
                return caller;
            }
            Sent.Add(((object[])args[1])[0]);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task RefusedCommandIsRepliedToItsSenderAsUnauthorized()
    {
        await SendAsync(AddUser("operator"));
        var clients = Clients.Create<IHubCallerClients, Clients>();
        var sent = ((Clients)(object)clients).Sent = [];
        Hub.Context = new HubCaller("terminal");
        Hub.Clients = clients;
        await Hub.OnConnectedAsync();
        Hub.SetReadyState(true);

        await SendAsync(ApiCommand.Create().Group("g1").Add().AddParameters(("Name", "Studio")), Data.Users.GetUserByUsername("operator"));

        Assert.Contains(sent, x => x is ApiCommand reply && reply.GetParameter<string>(ApiCommand.ERROR_PARAMETER) == "Unauthorized");
    }

    [Fact]
    public async Task GroupRemovedByTheUserWhoAddedItLeavesTheirUserGroup()
    {
        await SendAsync(AddUser("operator"));
        var user = Data.Users.GetUserByUsername("operator");
        var group = await AddUserGroupAsync("ug1", ("CanAddGroups", true));
        await SendAsync(ApiCommand.Create().UserGroup("ug1").Adopt(nameof(User), user.Id));

        await SendAsync(ApiCommand.Create().Group("g1").Add().AddParameters(("Name", "Studio")), user);
        Assert.Equal(["g1"], group.Groups);
        await SendAsync(ApiCommand.Create().Group("g1").Remove(), user);

        Assert.Null(Data.Groups.GetGroup("g1"));
        Assert.DoesNotContain("g1", group.Groups);
    }
}
