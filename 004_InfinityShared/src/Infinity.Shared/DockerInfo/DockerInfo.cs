/*
 * Plain data classes that System.Text.Json maps to and from a camelCase JSON document whose keys
 * match the Docker Engine system-information report. DockerInfo is the root. Plugins,
 * RegistryConfig (holding IndexConfig entries), Runtimes (holding RuntimeConfig), Swarm and three
 * Commit records hang off it as nested objects. Every nested object and list starts as an empty
 * instance, so a key missing from the JSON leaves a usable empty value instead of null, though an
 * explicit JSON null still overwrites it. Fields whose shape varies are typed object and are not
 * interpreted here.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Infinity.Shared.DockerInfo
{
    public class DockerInfo
    {
        /// <summary>
        /// Each JsonPropertyName fixes the exact JSON key used for both reading and writing,
        /// whatever the C# property is called.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("containers")]
        public int Containers { get; set; }
        [JsonPropertyName("containersRunning")]
        public int ContainersRunning { get; set; }
        [JsonPropertyName("containersPaused")]
        public int ContainersPaused { get; set; }
        [JsonPropertyName("containersStopped")]
        public int ContainersStopped { get; set; }
        [JsonPropertyName("images")]
        public int Images { get; set; }
        [JsonPropertyName("driver")]
        public string Driver { get; set; }
        /// <summary>
        /// Typed object, so System.Text.Json hands back a JsonElement holding whatever the JSON
        /// had, or null; callers must inspect it themselves.
        /// </summary>
        [JsonPropertyName("systemStatus")]
        public object SystemStatus { get; set; }
        /// <summary>
        /// The bool flags below accept only JSON true or false; a JSON null in any of them makes
        /// deserialization throw, because bool is not nullable.
        /// </summary>
        [JsonPropertyName("memoryLimit")]
        public bool MemoryLimit { get; set; }
        [JsonPropertyName("swapLimit")]
        public bool SwapLimit { get; set; }
        [JsonPropertyName("kernelMemory")]
        public bool KernelMemory { get; set; }
        [JsonPropertyName("kernelMemoryTCP")]
        public bool KernelMemoryTCP { get; set; }
        [JsonPropertyName("cpuCfsPeriod")]
        public bool CpuCfsPeriod { get; set; }
        [JsonPropertyName("cpuCfsQuota")]
        public bool CpuCfsQuota { get; set; }
        [JsonPropertyName("cpuShares")]
        public bool CpuShares { get; set; }
        [JsonPropertyName("cpuSet")]
        public bool CpuSet { get; set; }
        [JsonPropertyName("pidsLimit")]
        public bool PidsLimit { get; set; }
        [JsonPropertyName("iPv4Forwarding")]
        public bool IPv4Forwarding { get; set; }
        [JsonPropertyName("bridgeNfIptables")]
        public bool BridgeNfIptables { get; set; }
        [JsonPropertyName("bridgeNfIP6tables")]
        public bool BridgeNfIP6tables { get; set; }
        [JsonPropertyName("debug")]
        public bool Debug { get; set; }
        [JsonPropertyName("nFd")]
        public int NFd { get; set; }
        [JsonPropertyName("oomKillDisable")]
        public bool OomKillDisable { get; set; }
        [JsonPropertyName("nGoroutines")]
        public int NGoroutines { get; set; }
        /// <summary>
        /// Kept as the raw JSON text; no date parsing happens here, so the incoming format passes
        /// through unchanged.
        /// </summary>
        [JsonPropertyName("systemTime")]
        public string SystemTime { get; set; }
        [JsonPropertyName("loggingDriver")]
        public string LoggingDriver { get; set; }
        [JsonPropertyName("cgroupDriver")]
        public string CgroupDriver { get; set; }
        [JsonPropertyName("cgroupVersion")]
        public string CgroupVersion { get; set; }
        [JsonPropertyName("nEventsListener")]
        public int NEventsListener { get; set; }
        [JsonPropertyName("kernelVersion")]
        public string KernelVersion { get; set; }
        [JsonPropertyName("operatingSystem")]
        public string OperatingSystem { get; set; }
        [JsonPropertyName("osVersion")]
        public string OsVersion { get; set; }
        [JsonPropertyName("osType")]
        public string OsType { get; set; }
        [JsonPropertyName("architecture")]
        public string Architecture { get; set; }
        [JsonPropertyName("indexServerAddress")]
        public string IndexServerAddress { get; set; }
        [JsonPropertyName("ncpu")]
        public int Ncpu { get; set; }
        /// <summary>
        /// Typed long because totals above 2,147,483,647 overflow int; for example, 17,179,869,184
        /// fits here but would fail as an int.
        /// </summary>
        [JsonPropertyName("memTotal")]
        public long MemTotal { get; set; }
        [JsonPropertyName("genericResources")]
        public object GenericResources { get; set; }
        [JsonPropertyName("dockerRootDir")]
        public string DockerRootDir { get; set; }
        [JsonPropertyName("httpProxy")]
        public string HttpProxy { get; set; }
        [JsonPropertyName("httpsProxy")]
        public string HttpsProxy { get; set; }
        [JsonPropertyName("noProxy")]
        public string NoProxy { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("experimentalBuild")]
        public bool ExperimentalBuild { get; set; }
        [JsonPropertyName("serverVersion")]
        public string ServerVersion { get; set; }
        [JsonPropertyName("clusterStore")]
        public object ClusterStore { get; set; }
        [JsonPropertyName("clusterAdvertise")]
        public object ClusterAdvertise { get; set; }
        [JsonPropertyName("defaultRuntime")]
        public string DefaultRuntime { get; set; }
        [JsonPropertyName("liveRestoreEnabled")]
        public bool LiveRestoreEnabled { get; set; }
        [JsonPropertyName("isolation")]
        public string Isolation { get; set; }
        [JsonPropertyName("initBinary")]
        public string InitBinary { get; set; }
        [JsonPropertyName("productLicense")]
        public object ProductLicense { get; set; }
        [JsonPropertyName("defaultAddressPools")]
        public object DefaultAddressPools { get; set; }
        /// <summary>
        /// Each inner list is one row of strings; rows keep their JSON order, and no row length is
        /// enforced.
        /// </summary>
        [JsonPropertyName("driverStatus")]
        public List<List<string>> DriverStatus { get; set; } = new List<List<string>>();
        [JsonPropertyName("plugins")]
        public Plugins Plugins { get; set; } = new Plugins();
        [JsonPropertyName("registryConfig")]
        public RegistryConfig RegistryConfig { get; set; } = new RegistryConfig();
        [JsonPropertyName("labels")]
        public List<string> Labels { get; set; } = new List<string>();
        /// <summary>
        /// Only the two runtime keys mapped in Runtimes are captured; other runtime entries in the
        /// JSON have no property to land in.
        /// </summary>
        [JsonPropertyName("runtimes")]
        public Runtimes Runtimes { get; set; } = new Runtimes();
        [JsonPropertyName("swarm")]
        public Swarm Swarm { get; set; } = new Swarm();
        /// <summary>
        /// The three commit records share the Commit shape, and each starts as an empty instance
        /// with null Id and Expected.
        /// </summary>
        [JsonPropertyName("containerdCommit")]
        public Commit ContainerdCommit { get; set; } = new Commit();
        [JsonPropertyName("runcCommit")]
        public Commit RuncCommit { get; set; } = new Commit();
        [JsonPropertyName("initCommit")]
        public Commit InitCommit { get; set; } = new Commit();
        [JsonPropertyName("securityOptions")]
        public List<string> SecurityOptions { get; set; } = new List<string>();
        [JsonPropertyName("warnings")]
        public List<string> Warnings { get; set; } = new List<string>();
    }

    /// <summary>
    /// One registry index entry, stored as a value in RegistryConfig.IndexConfigs.
    /// </summary>
    public class IndexConfig
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("secure")]
        public bool Secure { get; set; }
        [JsonPropertyName("official")]
        public bool Official { get; set; }
        /// <summary>
        /// Typed List&lt;object&gt;, so each mirror entry comes back as a JsonElement rather than a
        /// string.
        /// </summary>
        [JsonPropertyName("mirrors")]
        public List<object> Mirrors { get; set; } = new List<object>();
    }

    public class Plugins
    {
        /// <summary>
        /// Left as object, unlike the three string lists below, so its content is not interpreted.
        /// </summary>
        [JsonPropertyName("authorization")]
        public object Authorization { get; set; }
        [JsonPropertyName("volume")]
        public List<string> Volume { get; set; } = new List<string>();
        [JsonPropertyName("network")]
        public List<string> Network { get; set; } = new List<string>();
        [JsonPropertyName("log")]
        public List<string> Log { get; set; } = new List<string>();
    }

    public class RegistryConfig
    {
        [JsonPropertyName("allowNondistributableArtifactsCIDRs")]
        public object AllowNondistributableArtifactsCIDRs { get; set; }
        [JsonPropertyName("allowNondistributableArtifactsHostnames")]
        public object AllowNondistributableArtifactsHostnames { get; set; }
        /// <summary>
        /// Unlike IndexConfig.Mirrors, the whole value here is one untyped object with no empty
        /// default.
        /// </summary>
        [JsonPropertyName("mirrors")]
        public object Mirrors { get; set; }
        [JsonPropertyName("insecureRegistryCIDRs")]
        public List<string> InsecureRegistryCIDRs { get; set; } = new List<string>();
        /// <summary>
        /// Keyed by each property name of the JSON indexConfigs object, and each value is read as
        /// an IndexConfig.
        /// </summary>
        [JsonPropertyName("indexConfigs")]
        public Dictionary<string, IndexConfig> IndexConfigs { get; set; } = new Dictionary<string, IndexConfig>();
    }

    public class RuntimeConfig
    {
        [JsonPropertyName("path")]
        public string Path { get; set; }
        /// <summary>
        /// Left as object, so argument lists of any shape deserialize without a fixed element type.
        /// </summary>
        [JsonPropertyName("args")]
        public object Args { get; set; }
    }

    public class Runtimes
    {
        /// <summary>
        /// This JSON key contains dots, so it is spelled out here rather than derived from the C#
        /// name.
        /// </summary>
        [JsonPropertyName("io.containerd.runc.v2")]
        public RuntimeConfig IoContainerdRuncV2 { get; set; } = new RuntimeConfig();
        [JsonPropertyName("runc")]
        public RuntimeConfig Runc { get; set; } = new RuntimeConfig();
    }
    
    public class Commit
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("expected")]
        public string Expected { get; set; }
    }

    /// <summary>
    /// Until JSON overrides them, the defaults are empty strings for ids, address and error,
    /// LocalNodeState "inactive", zero counts and false ControlAvailable.
    /// </summary>
    public class Swarm
    {
        [JsonPropertyName("nodeID")]
        public string NodeID { get; set; } = "";
        [JsonPropertyName("nodeAddr")]
        public string NodeAddr { get; set; } = "";
        [JsonPropertyName("localNodeState")]
        public string LocalNodeState { get; set; } = "inactive";
        [JsonPropertyName("controlAvailable")]
        public bool ControlAvailable { get; set; }
        [JsonPropertyName("error")]
        public string Error { get; set; } = "";
        [JsonPropertyName("remoteManagers")]
        public object RemoteManagers { get; set; }
        [JsonPropertyName("nodes")]
        public int Nodes { get; set; }
        [JsonPropertyName("managers")]
        public int Managers { get; set; }
        [JsonPropertyName("cluster")]
        public object Cluster { get; set; }
        [JsonPropertyName("warnings")]
        public object Warnings { get; set; }
    }
}
