/*
 * Describes one zone as lists of IDs for each kind of record it contains, including nested zones
 * through its own Zones list.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class Zone : Model
    {
        public string? ID { get; set; }

        public string? Name { get; set; }

        public List<string>? Zones { get; set; }

        public List<string>? Intercoms { get; set; }

        public List<string>? VirtualPorts { get; set; }

        public List<string>? Scenes { get; set; }

        public List<string>? Sources { get; set; }

        public List<string>? Destinations { get; set; }

        public List<string>? GPOs { get; set; }

        public List<string>? Nodes { get; set; }

        public List<string>? GPIs { get; set; }

        public List<string>? Expansions { get; set; }

        public List<string>? Groups { get; set; }

        public List<string>? PartyLines { get; set; }

        public List<string>? IFBs { get; set; }

        /// <summary>
        /// Members and Users share the UserMembership type, so both hold ID, member type and
        /// permission entries rather than plain ID strings.
        /// </summary>
        public List<UserMembership>? Members { get; set; }

        public List<UserMembership>? Users { get; set; }
    }
}
