using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// A collection of <see cref="VirtualPort" /> items.
    /// </summary>
    public class VirtualPortList : List<VirtualPort>, ICommandStringMappable
    {
        /// <summary>
        /// Gets the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.VirtualPort;

        /// <summary>
        /// Gets the virtual port.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>VirtualPort.</returns>
        public VirtualPort? GetVirtualPort(string id, string scene = null)
        {
            return this.FirstOrDefault(x => x.Id == id && x.SceneId == scene);
        }

        /// <summary>
        /// IDs the exists.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>System.Boolean.</returns>
        public bool IdExists(string id, string? scene = null)
        {
            return this.FirstOrDefault(x => x.Id == id && x.SceneId == scene) != null;
        }

        /// <summary>
        /// Gets the renderable virtual ports.
        /// </summary>
        /// <returns>IEnumerable&lt;VirtualPort&gt;.</returns>
        public IEnumerable<VirtualPort> GetRenderableVirtualPorts()
        {
            return this.Where(x => x.Destination != null && string.IsNullOrEmpty(x.SceneId));
        }
    }
}
