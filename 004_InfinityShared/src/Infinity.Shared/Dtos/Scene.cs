using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// Represents a collection of <see cref="DataObjectBase" /> item settings that represent the
    /// system's state in a specific moment.
    /// </summary>
    public class Scene : DataObjectBase, ICommandStringMappable, IZoneMember, INamed
    {
        /// <summary>
        /// Returns the command string.
        /// </summary>
        [JsonIgnore][Ignore] CommandStrings ICommandStringMappable.CommandString => CommandStrings.Scene;

        /// <summary>
        /// Initializes a new instance of the <see cref="Scene" /> class.
        /// </summary>
        public Scene() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Scene" /> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public Scene(ICommand command) : base(command) { }
    }
}
