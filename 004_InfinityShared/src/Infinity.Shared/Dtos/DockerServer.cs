/*
 * Describes Docker servers as data objects carrying a host and optional base ports for HTTP, LWRP
 * and RTCC, with a list type that finds a server by id.
 */
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

public class DockerServerList : List<DockerServer>, ICommandStringMappable
{
    [JsonIgnore]
    [Ignore]
    public CommandStrings CommandString => CommandStrings.DockerService;

    /// <summary>
    /// Returns null when no server has that id.
    /// </summary>
    public DockerServer GetDockerServer(string id)
    {
        return this.FirstOrDefault(x => x.Id == id);
    }
}

public class DockerServer(ICommand? command) : DataObjectBase(command), ICommandStringMappable, INamed
{
    public DockerServer() : this(null)
    {
    }

    [JsonIgnore]
    [Ignore]
    public new CommandStrings CommandString => CommandStrings.DockerService;

    public string? Host { get; set; }

    public int? BaseHttpPort { get; set; }
    public int? BaseLwrpPort { get; set; }
    public int? BaseRtccPort { get; set; }
}
