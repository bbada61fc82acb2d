/*
 * Holds one whole data set as a single object: a version string plus one nullable list per kind of
 * record, each list typed by a DTO class in this namespace. Any of these lists may be null, so
 * code that walks the data must check each one before iterating.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class Database
    {
        public string? Version { get; set; }

        public List<GPITrigger>? GPITriggers { get; set; }
        public List<Zone>? Zones { get; set; }
        public List<Firmware>? Firmwares { get; set; }
        public List<Renderer>? Renderers { get; set; }
        public List<Intercom>? Intercoms { get; set; }
        public List<Node>? Nodes { get; set; }
        public List<Source>? Sources { get; set; }
        public List<SAPSource>? SAPSources { get; set; }
        public List<Destination>? Destinations { get; set; }
        public List<GPIPort>? GPIPorts { get; set; }
        public List<GPOPort>? GPOPorts { get; set; }
        public List<Group>? Groups { get; set; }
        public List<IFB>? IFBs { get; set; }
        public List<Party>? PartyLines { get; set; }
        public List<VirtualPort>? VirtualPorts { get; set; }
        public List<Scene>? Scenes { get; set; }
        public List<ExpansionPanel>? Expansions { get; set; }

        /// <summary>
        /// Key assignments are kept in separate flat lists, one per key kind, rather than nested
        /// under each Intercom record.
        /// </summary>
        public List<IntercomKey>? Keys { get; set; }
        public List<IntercomGPIOTalkKey>? GPIOTalkKeys { get; set; }
        public List<IntercomGPIOListenKey>? GPIOListenKeys { get; set; }
        public List<IntercomGPIFunctionKey>? GPIFunctionKeys { get; set; }
        public List<IntercomGPOFunctionKey>? GPOFunctionKeys { get; set; }

        public List<User>? Users { get; set; }
        public List<UserGroup>? UserGroups { get; set; }
    }
}
