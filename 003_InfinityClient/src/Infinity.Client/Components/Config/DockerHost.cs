/*
 * Plain settable holder for a host's id, name, URL and base HTTP port, all optional strings.
 */
using Infinity.Shared.Dtos;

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
