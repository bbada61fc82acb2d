using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

public class DockerImage(ICommand? command) : DataObjectBase(command)
{
    public DockerImage() : this(null)
    {
    }

    public string? Repository { get; set; } // from docker.image.list

    public List<string>? Tags { get; set; } // from docker.image.list


    /// <summary>
    /// Do Not Use WIll be removed in future
    /// </summary>
    public string? ImageID { get; set; }

    /// <summary>
    /// maps to an id in the _core node array
    /// </summary>
    public int? CoreIndex { get; set; }

    public DateTime CreatedAt { get; set; }
    public long Size { get; set; }
}

public class DockerIntercomCoreList
{
    /// <summary>
    /// Intercom Id of the IC this set of cores belongs to
    /// </summary>
    public string IntercomId { get; set; } = null!;

    public string? IntercomName { get; set; }

    /// <summary>
    /// Name of the Docker container. A directory under /var/snap/ibss/common/run to look in.
    /// </summary>
    public string? ContainerName { get; set; }
    
    public string? Error { get; set; }

    /// <summary>
    /// Cores this Intercom runs.
    /// </summary>
    public List<int> Cores { get; set; } = [];
}
