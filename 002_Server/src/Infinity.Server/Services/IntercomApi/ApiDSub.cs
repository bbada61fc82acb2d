/*
 * Describes the settings document sent to a panel's /api/d, mapping each section to its short JSON
 * key. Every section starts as an empty collection, so sections absent from incoming JSON stay
 * empty rather than null.
 */
using System.Collections.Generic;
using Infinity.CodeGen;
using System.Text.Json.Serialization;

namespace Infinity.Server.Services.IntercomApi;

[GenerateEqualityMethod]
public partial class ApiDSub
{
    /// <summary>
    /// Excluded from JSON, so it is never sent to or read from the panel.
    /// </summary>
    [JsonIgnore]
    public bool Changed { get; set; } = default!;

    [JsonPropertyName("main")]
    public ApiMainD Main { get; set; } = new();

    [JsonPropertyName("party")]
    public Dictionary<string, ApiPartyLine> Party { get; set; } = new();

    [JsonPropertyName("ifb")]
    public Dictionary<string, ApiIfb> Ifbs { get; set; } = new();

    [JsonPropertyName("peer")]
    public Dictionary<string, ApiPeer> Peers { get; set; } = new();

    [JsonPropertyName("vp")]
    public Dictionary<string, ApiVirtualPort> VirtualPorts { get; set; } = new();

    [JsonPropertyName("groups")]
    public Dictionary<string, ApiGroup> Groups { get; set; } = new();

    [JsonPropertyName("renderer")]
    public Dictionary<string, ApiRenderer> Renderers { get; set; } = new();

    [JsonPropertyName("lwp")]
    public Dictionary<string, ApiSource> Sources { get; set; } = new();

    [JsonPropertyName("gpio")]
    public Dictionary<string, ApiGpioFunctionList> Gpio { get; set; } = new();
}
