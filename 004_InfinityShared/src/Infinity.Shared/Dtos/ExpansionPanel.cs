/*
 * Defines expansion panels as data objects holding network, web and LWRP access settings, firmware
 * and render state, key count and layout, and colours, plus a list type with id lookups. KeyCount
 * is the only property with validation attributes.
 */
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

public class ExpansionPanelList : List<ExpansionPanel>, ICommandStringMappable
{
    public ExpansionPanelList() { }
    public ExpansionPanelList(IEnumerable<ExpansionPanel> collection) : base(collection) { }
    [JsonIgnore]
    [Ignore]
    public CommandStrings CommandString => CommandStrings.ExpansionPanel;

    /// <summary>
    /// Returns null when no panel has that id.
    /// </summary>
    public ExpansionPanel GetExpansionPanel(string id)
    {
        return this.FirstOrDefault(x => x.Id == id)!;
    }

    /// <summary>
    /// True when any panel has the given id; because ids compare by equality, a null id matches
    /// panels that have no id.
    /// </summary>
    public bool IdExists(string id)
    {
        return this.FirstOrDefault(x => x.Id == id) != null;
    }
}

public class ExpansionPanel(ICommand? command = null) : DataObjectBase(command),
    ICommandStringMappable,
    IDevice,
    ITyped,
    IZoneMember,
    IHasFirmware,
    IHasWebApi,
    IRenderer,
    IHasKeys,
    ILwrpSource,
    IColoured
{
    public ExpansionPanel() : this(null)
    {
    }

    [JsonIgnore]
    [Ignore]
    public new CommandStrings CommandString => CommandStrings.ExpansionPanel;

    public int RenderBudget { get; set; }

    public string? IpAddress { get; set; }

    /// <summary>
    /// ErrorCheck flags a KeyCount of 0 or less. Required never triggers here, because an int is
    /// never null.
    /// </summary>
    [Required]
    [GreaterThan(Value = 0)]
    public int KeyCount { get; set; }

    /// <summary>
    /// Excluded from JSON, but To still copies it into the command parameters because it has no
    /// Ignore attribute.
    /// </summary>
    [JsonIgnore]
    public int[][]? KeyLayout { get; set; }

    public bool IsOnline { get; set; }

    public bool ManualAdvertisement { get; set; }

    /// <summary>
    /// Provides a location where the client can store the render order of Expansion Panels.
    /// </summary>
    public int Order { get; set; }


    public int Type { get; set; } = 3;

    public bool IsAbove { get; set; } = true;
    public string? WebUsername { get; set; }

    public bool UseProxy { get; set; }
    public string? WebPassword { get; set; }

    #region RenderTags and Firmware

    public uint? LivewireVersionNumber { get; set; }
    public int? WebPort { get; set; }
    public string? LwrpUsername { get; set; }
    public string? LwrpPassword { get; set; }
    public int LwrpPort { get; set; }
    public bool DoNotRender { get; set; }
    public bool IsUnAuthorized { get; set; }
    public string? LastError { get; set; }
    public bool IsErrorState { get; set; }
    public bool IsFirmwareValid { get; set; }
    public bool IsFirmwareUpdating { get; set; }
    public string? Firmware { get; set; }

    #endregion

    public bool HasReplyKey { get; set; }

    public bool IsIpExcluded { get; set; }

    public string? BackgroundColour { get; set; }

    public string? ForegroundColour { get; set; }

    /// <summary>
    /// Null means no advert time has been recorded.
    /// </summary>
    public DateTime? LastLivewireAdvert { get; set; }
}
