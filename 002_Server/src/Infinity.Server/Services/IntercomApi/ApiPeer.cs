/*
 * Holds one peer's name, colours and optional default role under the JSON keys named on each
 * property. All four properties are nullable, so any field missing from the JSON stays null.
 */
using Infinity.CodeGen;
using Infinity.Shared.Dtos;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Infinity.Server.Services.IntercomApi
{
    [DataContract]
    [GenerateEqualityMethod]
    public partial class ApiPeer
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }
        [JsonPropertyName("bgcolor")]
        public string? BackgroundColour { get; set; }
        [JsonPropertyName("fgcolor")]
        public string? ForegroundColour { get; set; }
        [JsonPropertyName("default_role")]
        public ApiRole? DefaultRole { get; set; }

    }
}
