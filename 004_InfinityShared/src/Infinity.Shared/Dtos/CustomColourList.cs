/*
 * List of CustomColour items that reports the CustomColour command string; the property is kept
 * out of JSON by JsonIgnore and also marked Ignore.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos
{
    public class CustomColourList : List<CustomColour>, ICommandStringMappable
    {
        [JsonIgnore]
        [Ignore]
        public CommandStrings CommandString => CommandStrings.CustomColour;
    }
}
