using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Tests.Security;
using Xunit;

namespace Infinity.Tests.Scenes;

public class SceneTests : PipelineTestBase
{
    private Task<ICommand> SnapshotAsync(string id, string name) =>
        SendAsync(ApiCommandHelpers.Scene(ApiCommand.Create(), id).Add().AddParameters("SNAPSHOT", true, "Name", name));

    private Task AddGroupAsync(string id, string name) =>
        SendAsync(ApiCommand.Create().Group(id).Add().AddParameters(("Name", name)));

    [Fact]
    public async Task SnapshotHoldsCopiesOfTheLiveMembersAndACloneCopiesTheScene()
    {
        await AddGroupAsync("g1", "Studio");

        await SnapshotAsync("s1", "Show");
        await SendAsync(ApiCommandHelpers.AddParameter(ApiCommandHelpers.Add(ApiCommandHelpers.Scene(ApiCommand.Create(), "s2"), new Scene { Id = "s2", Name = "Copy" }), "CLONE", "s1"));

        Assert.Equal("Show", Data.Scenes.GetScene("s1").Name);
        Assert.Equal("Copy", Data.Scenes.GetScene("s2").Name);
        Assert.Equal([null, "s1", "s2"], Data.Groups.Where(x => x.Id == "g1").Select(x => x.SceneId).Order());
    }

    [Fact]
    public async Task SceneIsRenamedAndRemovedWithItsMembers()
    {
        await AddGroupAsync("g1", "Studio");
        await SnapshotAsync("s1", "Show");

        await SendAsync(ApiCommand.Create().Scene("s1").Update().AddParameters(("Name", "Late show")));
        Assert.Equal("Late show", Data.Scenes.GetScene("s1").Name);

        await SendAsync(ApiCommand.Create().Scene("s1").Remove());
        Assert.Null(Data.Scenes.GetScene("s1"));
        Assert.Equal([null], Data.Groups.Select(x => x.SceneId));
    }

    [Fact]
    public async Task SettingASceneKeepsALiveBackupThatRestoresTheLiveData()
    {
        await AddGroupAsync("g1", "Studio");
        await SnapshotAsync("s1", "Show");
        await SendAsync(ApiCommand.Create().Group("g1").Update().AddParameters(("Name", "Rehearsal")));

        await SendAsync(ApiCommand.Create().System("SETSCENE").AddParameter("SCENE", "s1"));

        var backup = Data.Scenes.Single(x => x.Name == "Live Backup");
        Assert.Equal("Rehearsal", Data.Groups.Single(x => x.Id == "g1" && x.SceneId == backup.Id).Name);
        Assert.Equal("Studio", Data.Groups.Single(x => x.Id == "g1" && x.SceneId == null).Name);
        Assert.Equal(["s1"], Data.GetActiveSceneIds());

        await SendAsync(ApiCommand.Create().System("UNSETSCENE").AddParameter("SCENE", "s1"));

        Assert.Empty(Data.GetActiveSceneIds());
        await SendAsync(ApiCommand.Create().System("SETSCENE").AddParameter("SCENE", backup.Id));

        Assert.Equal("Rehearsal", Data.Groups.Single(x => x.Id == "g1" && x.SceneId == null).Name);
        Assert.Contains(Data.Groups, x => x.Id == "g1" && x.SceneId == backup.Id);
    }

    [Fact]
    public async Task ZoneIsAddedEditedAdoptsAndReleasesMembersAndIsRemoved()
    {
        await AddGroupAsync("g1", "Studio");

        await SendAsync(ApiCommand.Create().Zone("z1").Add(new Zone { Id = "z1", Name = "North", Members = [] }));
        await SendAsync(ApiCommand.Create().Zone("z1").Update().AddParameters(("Name", "South")));
        await SendAsync(ApiCommand.Create().Zone("z1").Adopt(nameof(Group), "g1"));
        var zone = Data.Zones.GetZone("z1");
        Assert.Equal("South", zone.Name);
        Assert.Equal(["g1"], zone.Members.Select(x => x.MemberId));

        await SendAsync(ApiCommand.Create().Zone("z1").Release(nameof(Group), "g1"));
        Assert.Empty(zone.Members);
        await SendAsync(ApiCommand.Create().Zone("z1").Remove());
        Assert.Null(Data.Zones.GetZone("z1"));
    }

    [Fact]
    public async Task ZonedSceneRestoresTheZonesMembersAfterOneOutsideTheZone()
    {
        await AddGroupAsync("g1", "One");
        await AddGroupAsync("g2", "Two");
        await SnapshotAsync("s1", "Show");
        await SendAsync(ApiCommand.Create().Zone("z1").Add(new Zone { Id = "z1", Name = "North", Members = [] }));
        await SendAsync(ApiCommand.Create().Zone("z1").Adopt(nameof(Scene), "s1"));
        await SendAsync(ApiCommand.Create().Zone("z1").Adopt(nameof(Group), "g2"));
        await SendAsync(ApiCommand.Create().Group("g2").Update().AddParameters(("Name", "Other")));

        await SendAsync(ApiCommand.Create().System("SETSCENE").AddParameter("SCENE", "s1"));

        Assert.Equal("Two", Data.Groups.GetGroup("g2").Name);
    }
}
