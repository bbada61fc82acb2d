/*
 * Holds one mutable settings object that gathers a site's device collections, flags and limits
 * into a single serializable payload, plus a System.Text.Json context for it. Most list properties
 * start as empty lists, so callers can add to them without null checks; three lists are left null.
 * DataSourceGen supplies generated metadata so the whole Data graph can be serialized without
 * runtime reflection.
 */
using Infinity.Shared.TypeGenAttributes;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    [Interface(Formatter = typeof(NpmDebuggerStripFormatter))]
    public class Data
    {
        /// <summary>
        /// Uses the Bridge as the renderer
        /// </summary>
        public bool UseBackupRenderers { get; set; } = false;

        /// <summary>
        /// Site to query microservice data for
        /// </summary>
        public int SiteId { get; set; }

        /// <summary>
        /// IP Address of the dashboard where the Dashboard DSP is hosted
        /// </summary>
        public string DashboardIp { get; set; }

        public List<Intercom> Intercoms { get; set; } = new List<Intercom>();
        /// <summary>
        /// Temporary transit holder for SAP files
        /// </summary>
        public List<string> SapSources { get; set; } = new List<string>();
        /// <summary>
        /// Each of these collections starts empty, so a JSON payload that omits the property still
        /// yields an empty list, while an explicit null in the JSON replaces it with null.
        /// </summary>
        public List<InputFile> Sources { get; set; } = new List<InputFile>();
        public List<Destination> Destinations { get; set; } = new List<Destination>();
        public List<Node> Nodes { get; set; } = new List<Node>();
        public List<string> ExpansionPanels { get; set; } = new List<string>();
        public List<Group> Groups { get; set; } = new List<Group>();
        public List<Renderer> Renderers { get; set; } = new List<Renderer>();
        public List<Ifb> Ifbs { get; set; } = new List<Ifb>();
        public List<VirtualPort> VirtualPorts { get; set; } = new List<VirtualPort>();
        public List<PartyLine> PartyLines { get; set; } = new List<PartyLine>();
        public List<Key> Keys { get; set; } = new List<Key>();
        public List<GpiFunction> GpiFunctions { get; set; } = new List<GpiFunction>();
        public List<GpoFunction> GpoFunctions { get; set; } = new List<GpoFunction>();
        public List<GpioPort> GpiPorts { get; set; } = new List<GpioPort>();
        public List<GpioPort> GpoPorts { get; set; } = new List<GpioPort>();
        public List<GpioPort> GpiFixedFunctions { get; set; } = new List<GpioPort>();
        public List<GpioPort> GpoFixedFunctions { get; set; } = new List<GpioPort>();
        public List<Zone> Zones { get; set; } = new List<Zone>();
        public List<Scene> Scenes { get; set; } = new List<Scene>();
        public List<Firmware> Firmwares { get; set; } = new List<Firmware>();
        /// <summary>
        /// For some languages, 4G Receivers / Beltpacks
        /// </summary>
        public bool UseBeltpacksAsRenderers { get; set; }
        /// <summary>
        /// Elements are typed as interfaces, so by default System.Text.Json writes only the members
        /// declared on IUser and IUserGroup.
        /// </summary>
        public List<IUser> Users { get; set; } = new List<IUser>();
        public List<IUserGroup> UserGroups { get; set; } = new List<IUserGroup>();
        public string MinimumFirmwareVersion { get; set; } = "8.7.2";
        public bool ShowExcludedDevices { get; set; }
        public string ManagePrefix { get; set; } // To add at beginning of sr1m endpoints
        /// <summary>
        /// These state flags all default to false, and nothing in this class links them or enforces
        /// an order between them.
        /// </summary>
        public bool IsIngestComplete { get; set; }
        public bool IsInitialDataComplete { get; set; }
        public bool IsConfigRequired { get; set; } = false;
        public bool IsMigrating { get; set; }
        /// <summary>
        /// Unlike the lists above, these three have no initializer, so they are null on a new Data
        /// and stay null when the JSON omits them; check for null before iterating.
        /// </summary>
        public List<ManualAdvert> ManualAdverts { get; set; }
        public List<WebLink> WebLinks { get; set; }
        public List<DockerServer> DockerServers { get; set; }
        public List<Colour> CustomColours { get; set; } = new List<Colour>();
        public bool EnableRendererAdverts { get; set; }

        /// <summary>
        /// Both bounds start at 0 and no relation between them is enforced here, so a range check
        /// should not assume that Min is less than or equal to Max.
        /// </summary>
        public int MinRendererChannelNumber { get; set; }
        public int MaxRendererChannelNumber { get; set; }

        public string MemberId { get; set; }
        public string CommandString { get; set; }
    }

    [JsonSerializable(typeof(Data))]
    public partial class DataSourceGen : JsonSerializerContext
    {
    }
}
