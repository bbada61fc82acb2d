using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// A collection of <see cref="PartyLine" /> items
    /// </summary>
    public class PartyLineList : List<PartyLine>, ICommandStringMappable
    {
        /// <summary>
        /// Gets the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.PartyLine;

        /// <summary>
        /// Gets the partyLine by id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>PartyLine.</returns>
        public PartyLine? GetPartyLine(string id, string scene = null)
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
        /// Gets the renderable party lines.
        /// </summary>
        /// <returns>IEnumerable&lt;PartyLine&gt;.</returns>
        public IEnumerable<PartyLine> GetRenderablePartyLines()
        {
            return this.Where(x => x.Destinations != null && x.Destinations.Count > 0 && string.IsNullOrEmpty(x.SceneId));
        }
    }
}
