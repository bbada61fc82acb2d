using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// A collection of <see cref="SapSource" /> instances
    /// </summary>
    public class SapSourceList : List<SapSource>, ICommandStringMappable
    {
        /// <summary>
        /// Returns the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.Source;

        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>SapSource.</returns>
        public SapSource? GetSource(string id)
        {
            // Exact, case-sensitive Id match. Returns the first source if Ids repeat, or null when
            // none match.
            return this.FirstOrDefault(x => x.Id == id);
        }
    }
}
