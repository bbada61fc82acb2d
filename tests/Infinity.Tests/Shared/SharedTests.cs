using System.Net;
using System.Text.Json;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Shared.Tools;
using Xunit;

namespace Infinity.Tests.Shared;

public class SharedTests
{
    [Fact]
    public async Task DataSavedWithTheGeneratedContextReadsBackWithItsLists()
    {
        var data = new Data();
        data.EnsureAdminUserAndGroup("admin", "secret");
        data.Intercoms.Add(new Intercom { Id = "i1", Name = "Studio 1", KeyCount = 12 });
        data.Groups.Add(new Group { Id = "g1", Name = "Crew" });

        using var stream = new MemoryStream();
        await JsonSerializer.SerializeAsync(stream, data, DataSourceGen.Default.Data);
        stream.Position = 0;
        var loaded = await JsonSerializer.DeserializeAsync<Data>(stream, new JsonSerializerOptions());

        Assert.Equal("Studio 1", loaded.Intercoms.GetIntercom("i1").Name);
        Assert.Equal(12, loaded.Intercoms.GetIntercom("i1").KeyCount);
        Assert.Equal("Crew", loaded.Groups.GetGroup("g1").Name);
        var admin = loaded.Users.GetUserByUsername("admin");
        Assert.Contains(admin.Id, loaded.UserGroups.Single(x => x.IsAdmin).Users);
        Assert.Contains(loaded.UserGroups, x => x.IsSuper);
    }

    [Fact]
    public void ApiCommandWireFormParsesBackToTheSameCommand()
    {
        var command = ApiCommand.Create().Intercom("i1").Update().AddParameters(("Name", "Studio 1".EnsureQuotes()), ("KeyCount", 12));

        var parsed = (ApiCommand)new ApiCommand().Parse(command.Serialize());

        Assert.Equal(CommandStrings.Intercom, parsed.CommandString);
        Assert.Equal(CommandOperators.Update, parsed.CommandOperator);
        Assert.Equal("i1", parsed.Id);
        Assert.Equal("Studio 1", parsed.GetParameter<string>("name"));
        Assert.Equal(12, parsed.GetParameter<int>("KEYCOUNT"));
    }

    [Fact]
    public void ApiCommandWithAnUnknownOperatorIsRefused()
    {
        Assert.Throws<NotImplementedException>(() => new ApiCommand().Parse("INTERCOM *:i1"));
    }

    [Fact]
    public void PasswordHashDependsOnPasswordAndSalt()
    {
        var salt = PasswordHashing.GenerateSalt();

        Assert.Equal(PasswordHashing.Hash("admin", salt), PasswordHashing.Hash("admin", salt));
        Assert.NotEqual(PasswordHashing.Hash("admin", salt), PasswordHashing.Hash("admin1", salt));
        Assert.NotEqual(PasswordHashing.Hash("admin", salt), PasswordHashing.Hash("admin", PasswordHashing.GenerateSalt()));
    }

    [Fact]
    public void CompressedDataDecompressesToTheSameContent()
    {
        var bytes = Compression.Compress(new List<string> { "a", "b" });

        Assert.Equal(["a", "b"], Compression.Decompress<List<string>>(bytes));
    }

    [Fact]
    public void SdpDecoderReadsSessionNameAndConnection()
    {
        var sdp = new SdpDecoder("v=0\r\ns=Studio Mic\r\nc=IN IP4 239.192.0.5/32\r\na=one\r\na=two\r\n");

        Assert.Equal("Studio Mic", sdp.SessionName);
        Assert.Equal("239.192.0.5", sdp.Connection.Address);
        Assert.Equal("32", sdp.Connection.Prefix);
        Assert.Equal("one;two", sdp.GetValue("a"));
    }

    [Fact]
    public void IpAddressRangeParsesRangesAndSingleAddresses()
    {
        var ranges = IpAddressRange.Parse("127.0.0.10-127.0.0.20, 127.0.0.99");

        Assert.True(ranges[0].IsInRange(IPAddress.Parse("127.0.0.15")));
        Assert.False(ranges[0].IsInRange(IPAddress.Parse("127.0.0.21")));
        Assert.True(ranges[1].IsInRange(IPAddress.Parse("127.0.0.99")));
        Assert.Throws<Exception>(() => IpAddressRange.Parse("127.0.0.1-127.0.0.2-127.0.0.3"));
    }

    [Fact]
    public void SourceGivenOnlyAChannelGetsItsLivewireAddressAndAnOtherAddressSurvivesSaving()
    {
        Assert.Equal("239.192.0.5", new Source { Channel = 5 }.MulticastAddress);

        var json = JsonSerializer.Serialize(new Source { Id = "s1", MulticastAddress = "239.69.1.2" }, DataSourceGen.Default.Source);
        Assert.Equal("239.69.1.2", JsonSerializer.Deserialize(json, DataSourceGen.Default.Source).MulticastAddress);
    }
}
