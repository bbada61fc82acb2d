using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// Represents a zone profile that members can be added to, members can be shared between zones
    /// </summary>
    public class Zone : DataObjectBase, ICommandStringMappable, IZoneMember
    {
        /// <summary>
        /// Gets the command string.
        /// </summary>
        [JsonIgnore][Ignore] CommandStrings ICommandStringMappable.CommandString => CommandStrings.Zone;

        /// <summary>
        /// Gets or sets the member list.
        /// </summary>
        /// <value>The list of members belonging to this zone.</value>
        public List<ZoneMember> Members { get; set; } = new List<ZoneMember>();

        /// <summary>
        /// Boolean flag that controls whether this zone's members will respond to zone activations.
        /// </summary>
        public bool BindsRenderers { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Zone" /> class.
        /// </summary>
        public Zone() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Zone" /> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public Zone(ICommand command) : base(command) { }

        /// <summary>
        /// Checks the zone membership.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>bool.</returns>
        public bool CheckZoneMembership(IDataObject item)
        {
            // Both kind and id must match. A Node and a Scene sharing an id stay distinct. An item
            // that is not ICommandStringMappable never matches.
            return Members.Any(x => item is ICommandStringMappable s && x.CommandString == s.CommandString && x.MemberId == item.Id);
        }

        /// <summary>
        /// Checks the zone membership.
        /// </summary>
        /// <param name="commandString">The command string.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>bool.</returns>
        public bool CheckZoneMembership(CommandStrings commandString, string? id)
        {
            // A null or empty id returns false before any member is scanned. Empty member ids
            // therefore never match here.
            return !string.IsNullOrEmpty(id) && Members.Any(x => x.CommandString == commandString && x.MemberId == id);
        }

        /// <summary>
        /// Checks the zone membership.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>bool.</returns>
        public bool CheckZoneMembership(IDevice device)
        {
            // A device with a null or empty Id is never a member, even when a member entry has an
            // empty MemberId.
            return !string.IsNullOrEmpty(device.Id) && Members.Any(x => x.CommandString == device.CommandString && x.MemberId == device.Id);
        }
    }
}
