using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// represents a collection of sources and destinations that are routed together by this control system
    /// </summary>
    public class PartyLine : DataObjectBase, ISceneMember, ICommandStringMappable, IColoured, IZoneMember, INamed
    {
        /// <summary>
        /// Gets the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.PartyLine;

        /// <summary>
        /// Gets or sets the last scene action.
        /// </summary>
        /// <value>The last scene action.</value>
        public string? LastSceneAction { get; set; }

        /// <summary>
        /// Gets or sets the scene id.
        /// </summary>
        /// <value>The scene identifier.</value>
        public string? SceneId { get; set; }

        /// <summary>
        /// Gets or sets the virtual ports.
        /// </summary>
        /// <value>The virtual ports.</value>
        public List<string> VirtualPorts { get; set; } = new List<string>();

        /// <summary>
        /// use this property to calculate and supply the last known volume level for this partyline
        /// a value of -1 indicates that the volume level is unknown, other values are percentages
        /// </summary>
        public int? GetVolume { get; set; }

        /// <summary>
        /// Gets or sets the T role.
        /// </summary>
        /// <value>The T role.</value>
        public RoleTL? T { get; set; }

        /// <summary>
        /// Gets or sets the L role.
        /// </summary>
        /// <value>The L role.</value>
        public RoleTL? L { get; set; }

        /// <summary>
        /// Part of IColoured. Nullable, so a party line with no colour set carries null. No format
        /// check is done here.
        /// </summary>
        public string? BackgroundColour { get; set; }

        /// <summary>
        /// Part of IColoured, like BackgroundColour. It is nullable and stored unvalidated.
        /// </summary>
        public string? ForegroundColour { get; set; }

        /// <summary>
        /// Gets or sets the intercoms.
        /// </summary>
        /// <value>The intercoms.</value>
        public List<string> Intercoms { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the sources.
        /// </summary>
        /// <value>The sources.</value>
        public List<string> Sources { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the destinations.
        /// </summary>
        /// <value>The destinations.</value>
        public List<string> Destinations { get; set; } = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PartyLine" /> class.
        /// </summary>
        public PartyLine() { }

        /// <summary>
        /// Partylines the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        public PartyLine(ICommand command) : base(command) { }
    }
}
