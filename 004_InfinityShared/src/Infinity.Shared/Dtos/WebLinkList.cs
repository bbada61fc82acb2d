using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// A collection of <see cref="WebLink"/> items
    /// </summary>
    public class WebLinkList : List<WebLink>, ICommandStringMappable
    {
        /// <summary>
        /// Returns the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.WebLink;
    }
}
