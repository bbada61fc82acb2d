using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    ///  Collects and represents a <see cref="Renderer"/> collection
    /// </summary>
    public class RendererList : List<Renderer>, ICommandStringMappable
    {
        /// <summary>
        /// Gets the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.Renderer;

        /// <summary>
        /// Gets the renderer by the specified identifier
        /// </summary>
        /// <param name="id">The renderer's identifier</param>
        /// <returns>Returns a a <see cref="Renderer"/> item</returns>
        public Renderer? GetRenderer(string id)
        {
            // Exact, case-sensitive Id match. Returns the first renderer if Ids repeat, otherwise
            // null.
            return this.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Gets Renderers by the specified device id.
        /// </summary>
        /// <param name="id">The device id</param>
        /// <returns>Returns a list of Renderers collected with the device identifier</returns>
        public List<Renderer> GetRenderersByDeviceId(string id)
        {
            // Builds a new list on every call. When no renderer uses this device, the list is
            // empty, never null.
            return this.Where(x => x.DeviceId == id).ToList();
        }


        /// <summary>
        /// Lazy, so the filter runs only when enumerated. Changing the list while enumerating
        /// throws InvalidOperationException.
        /// </summary>
        public IEnumerable<Renderer> GetRendererByDestination(string destinationId)
        {
            // Renderers whose Destinations is null are skipped instead of throwing.
            return this.Where(x => x.Destinations != null && x.Destinations.Contains(destinationId));
        }

        /// <summary>
        /// Idexists the specified identifier.
        /// </summary>
        /// <param name="id">The renderer identifier</param>
        /// <returns>Returns a <see cref="bool"/> on whether the renderer exists in the collection</returns>
        public bool IdExists(string id)
        {
            // True when any renderer has this exact, case-sensitive Id.
            return this.FirstOrDefault(x => x.Id == id) != null;
        }
    }
}
