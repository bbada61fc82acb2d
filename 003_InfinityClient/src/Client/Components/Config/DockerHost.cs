using Infinity.Shared.Dtos;
using Infinity.Shared.Extensions;

namespace Infinity.Client.Components.Config
{
    public class DockerHost
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? HostUrl { get; set; }
        public string? BaseHttpPort { get; set; }
    }
}
