using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// Represents a method of routing a source to destinations, it routes one source to one destination
    /// </summary>
    public class VirtualPort : DataObjectBase, ISceneMember, ICommandStringMappable, IZoneMember, INamed, ITyped, IColoured
    {
        /// <summary>
        /// Gets the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.VirtualPort;

        /// <summary>
        /// Gets or sets the last scene action.
        /// </summary>
        /// <value>The last scene action.</value>
        public string? LastSceneAction { get; set; }

        /// <summary>
        /// Gets or sets the scene id value. Do not persist, Load will set this after a scene has been loaded. Scenes have their own database file or directory
        /// </summary>
        /// <value>The scene identifier.</value>
        public string? SceneId { get; set; }

        /// <summary>
        /// Gets or sets the type of the <see cref="VirtualPort"/>, i.e destination or source
        /// </summary>
        /// <value>The type of the device.</value>
        public int Type { get; set; } = -1;

        /// <summary>
        /// Gets the background colour
        /// </summary>
        public string? BackgroundColour { get; set; }

        /// <summary>
        /// Gets the foreground colour
        /// </summary>
        public string? ForegroundColour { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        public string? Source { get; set; }

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        /// <value>The destination.</value>
        public string? Destination { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualPort" /> class.
        /// </summary>
        public VirtualPort() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualPort" /> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public VirtualPort(ICommand command) : base(command) { }
    }
}
