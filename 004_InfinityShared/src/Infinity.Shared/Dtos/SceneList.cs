using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// Represents and contains <see cref="Scene"/> items
    /// </summary>
    public class SceneList : List<Scene>, ICommandStringMappable
    {
        /// <summary>
        /// Returns the command string.
        /// </summary>
        [JsonIgnore][Ignore] CommandStrings ICommandStringMappable.CommandString => CommandStrings.Scene;

        /// <summary>
        /// Gets the scene.
        /// </summary>
        /// <param name="Id">The identifier.</param>
        /// <returns>Scene.</returns>
        public Scene? GetScene(string Id)
        {
            // Exact, case-sensitive Id match. Returns the first scene if Ids repeat, or null.
            return this.FirstOrDefault(x => x.Id == Id);
        }

        /// <summary>
        /// Idexists.
        /// </summary>
        /// <param name="Id">The identifier.</param>
        /// <returns>bool.</returns>
        public bool IdExists(string Id)
        {
            // True when at least one scene has this exact Id. Duplicates still count once.
            return this.FirstOrDefault(x => x.Id == Id) != null;
        }        
    }
}
