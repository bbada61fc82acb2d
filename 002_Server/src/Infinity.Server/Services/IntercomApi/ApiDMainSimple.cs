/*
 * Carries only the label and the key map of a full ApiD's main section, copied through the
 * constructor and serialized as "label" and "keys".
 */
using Infinity.CodeGen;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Infinity.Server.Services.IntercomApi;

[GenerateEqualityMethod]
public partial class ApiDMainSimple
{
    public ApiDMainSimple(ApiD api) 
    {
        Label = api.Main.Label;
        // Shares the same dictionary instance rather than copying it.
        Keys = api.Main.Keys;
    }
    [JsonPropertyName("label")]
    public string? Label { get; set; }

    [JsonPropertyName("keys")]
    public Dictionary<string, ApiKey> Keys { get; set; } = default!;
}
