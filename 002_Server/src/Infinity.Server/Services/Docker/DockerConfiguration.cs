/*
 * Plain settings classes: one Docker configuration holding container name prefixes, a dashboard
 * IP, optional base ports and a list of host entries, each with its own id, address, name and
 * optional base ports.
 */
using System.Collections.Generic;

namespace Infinity.Server.Services.Docker
{
    public class DockerHostConfiguration
    {
        public string? Id { get; set; }
        public string? Host { get; set; }
        public int? BaseHttpPort { get; set; }
        public int? BaseLwrpPort { get; set; }
        public int? BaseRtccPort { get; set; }
        public string? Name { get; set; }
    }

    public class DockerConfiguration
    {
        /// <summary>
        /// Both prefixes default to "vip" and "vcp" when the configuration leaves them unset.
        /// </summary>
        public string VipContainerPrefix { get; set; } = "vip";
        public string VcpContainerPrefix { get; set; } = "vcp";
        public string? DashboardIp { get; set; }
        public int? BaseHttpPort { get; set; }
        public int? BaseLwrpPort { get; set; }
        public int? BaseRtccPort { get; set; }
        public List<DockerHostConfiguration>? Hosts { get; set; }
    }
}
