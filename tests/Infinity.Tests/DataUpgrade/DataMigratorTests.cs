using Infinity.Server.DataUpgrade;
using Infinity.Shared;
using Xunit;

namespace Infinity.Tests.DataUpgrade;

/// <summary>
/// The migration reads the 2.x database where the server looks for it on Linux (/Infinity/db.dat).
/// </summary>
public class DataMigratorTests : IDisposable
{
    private readonly FilePaths paths = new(true);

    public DataMigratorTests()
    {
        Directory.CreateDirectory(paths.ConfigFolder);
        Dispose();
    }

    public void Dispose()
    {
        foreach (var file in new[] { paths.PrimaryDatabasePath, paths.PrimaryDatabasePath + ".damaged", paths.BackupDatabasePath })
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void Migrates2xDatabaseWithItsLinks()
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "DataUpgrade", "db.dat"), paths.PrimaryDatabasePath);

        var data = DataMigrator.Migrate2x2Database(true);

        Assert.True(data.IsMigrating);
        Assert.Equal(["Studio 1", "Studio 2"], data.Intercoms.Select(x => x.Name));
        Assert.Equal(["ex1"], data.Intercoms.GetIntercom("ic1").ExpansionPanels);
        Assert.Equal("Node A", data.Nodes.Single().Name);
        Assert.Equal("nd1", data.Sources.GetSource("src1").Node);
        Assert.Single(data.GpiPorts);
        Assert.Single(data.GpoPorts);
        Assert.Equal(["Crew"], data.Groups.Select(x => x.Name));
        Assert.Equal(["Production"], data.PartyLines.Select(x => x.Name));
        Assert.Equal(["Presenter"], data.Ifbs.Select(x => x.Name));
        Assert.Equal("src1", data.VirtualPorts.GetVirtualPort("vp1").Source);
        Assert.Equal(2, data.Keys.Count);
        Assert.Equal(["Evening Show"], data.Scenes.Select(x => x.Name));

        var users = data.UserGroups.Single(x => x.Name == "Users");
        Assert.Equal(["u1", "u2"], users.Users);
        Assert.NotNull(data.Users.GetUserByUsername("admin"));

        var zone = data.Zones.Single(x => x.Id == "z1");
        Assert.True(zone.CheckZoneMembership(CommandStrings.Intercom, "ic1"));
        Assert.True(zone.CheckZoneMembership(CommandStrings.ExpansionPanel, "ex1"));
        Assert.True(zone.CheckZoneMembership(CommandStrings.User, "u1"));
    }

    [Fact]
    public void BackupDatabaseIsMigratedWhenThePrimaryIsMissing()
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "DataUpgrade", "db.dat"), paths.BackupDatabasePath);

        Assert.Equal(["Studio 1", "Studio 2"], DataMigrator.Migrate2x2Database(true)?.Intercoms.Select(x => x.Name));
    }

    [Fact]
    public void DamagedDatabaseIsSetAsideAndNothingIsMigrated()
    {
        File.WriteAllText(paths.PrimaryDatabasePath, "{ \"Intercoms\": [] } }");

        Assert.Null(DataMigrator.Migrate2x2Database(true));
        Assert.True(File.Exists(paths.PrimaryDatabasePath + ".damaged"));
    }

    [Fact]
    public void UnreadableEncryptedDatabaseMigratesNothing()
    {
        File.WriteAllText(paths.PrimaryDatabasePath, "bm90IGVuY3J5cHRlZCB3aXRoIHRoaXMga2V5IGF0IGFsbA==");

        Assert.Null(DataMigrator.Migrate2x2Database(true));
        Assert.True(File.Exists(paths.PrimaryDatabasePath));
    }
}
