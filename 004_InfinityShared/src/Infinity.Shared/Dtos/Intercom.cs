/*
 * Holds intercom records, a list type for looking them up, and integer type codes with readable
 * names. List lookups match SceneId exactly, while GetLiveIntercoms and GetProvisionableIntercoms
 * keep only records whose SceneId is null or empty. ContainsPanlsOfType checks each record's Type
 * against a caller's list of codes, and IntercomTypes.GetName turns one code into a label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

/// <summary>
/// GetProvisionableIntercoms is a property that builds a new List on every read, so adding to or
/// removing from the result leaves this collection unchanged. ContainsPanlsOfType returns false
/// when either this list or the given types list is empty.
/// </summary>
public class IntercomList : List<Intercom>, ICommandStringMappable
{
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.Intercom;

	/// <summary>
	/// Returns an Intercom with the specified id
	/// </summary>
	/// <param name="id">Identifies the Intercom</param>
	/// <param name="scene">Identifies the scene</param>
	public Intercom GetIntercom(string id, string scene = null) => this.FirstOrDefault(x => x.Id == id && x.SceneId == scene);

	/// <summary>
	/// Returns raw/bone intercoms.
	/// </summary>
	public IEnumerable<Intercom> GetLiveIntercoms() => this.Where(x => string.IsNullOrEmpty(x.SceneId));

	/// <summary>
	/// Returns true if the id exists
	/// </summary>
	/// <param name="id">Identifies the Intercom</param>
	/// <param name="scene">Identifies the scene</param>
	public bool IdExists(string id, string scene = null) => this.FirstOrDefault(x => x.Id == id && x.SceneId == scene) != null;

	/// <summary>
	/// Returns true if any intercom has one of the specified types
	/// </summary>
	public bool ContainsPanlsOfType(List<int> types) => this.FirstOrDefault(x => types.Contains(x.Type)) != null;

	/// <summary>
	/// Returns a list of intercoms that have ProvisionOnDocker set to true
	/// </summary>
	public List<Intercom> GetProvisionableIntercoms => this.Where(x => x.ProvisionOnDocker && string.IsNullOrEmpty(x.SceneId)).ToList();
}

public class Intercom : DataObjectBase, ISceneMember, ICommandStringMappable, IDevice, INamed, ITyped, IZoneMember, IHasKeys, IHasFirmware, IHasWebApi, IRenderer, ILwrpSource, IColoured
{
	public Intercom(ICommand command) : base(command) { }
	public Intercom() { }

    #region STRUCTURE VARIABLES

    public string LastSceneAction { get; set; }
	public int RenderBudget { get; set; }
    /// <summary>
    /// Together with a null or empty SceneId, this flag decides whether
    /// IntercomList.GetProvisionableIntercoms returns the intercom.
    /// </summary>
    public bool ProvisionOnDocker { get; set; }
	public string DockerInstance { get; set; }
	public string DockerContainerId { get; set; }
	public string DockerImageId { get; set; }
	public int? DockerCoreIndex { get; set; }
	public string WebUsername { get; set; }
	public string WebPassword { get; set; }
	public int? WebPort { get; set; }
	public string LwrpUsername { get; set; }
	public string LwrpPassword { get; set; }
	public int LwrpPort { get; set; }
	public bool ManualAdvertisement { get; set; }
	public bool IsUnAuthorized { get; set; }
	public bool IsFirmwareUpdating { get; set; }
	public string Firmware { get; set; }
	public uint? LivewireVersionNumber { get; set; }
	public bool IsLink { get; set; }
	public bool IsLowPriorityRenderer { get; set; }
	public bool DoNotRender { get; set; }
	public string IpAddress { get; set; }
	public int KeyCount { get; set; }
	public string LastError { get; set; }
	public bool IsOnline { get; set; }
	public bool UseProxy { get; set; }
	public bool IsErrorState { get; set; }
	public bool IsFirmwareValid { get; set; }
	public string SceneId { get; set; }
	public bool IsIpExcluded { get; set; }
	public string ProgramSource { get; set; }
    public bool HasReplyKey { get; set; }

    #endregion

    #region IINTERCOM

    /// <summary>
    /// Type is the field that IntercomList.ContainsPanlsOfType compares against its list of integer
    /// codes.
    /// </summary>
    [Required]
	public int Type { get; set; }
	public string BackgroundColour { get; set; }
	public string ForegroundColour { get; set; }

	/// <summary>
	/// A new instance starts with no expansion panels and with expansions allowed.
	/// </summary>
	public List<string> ExpansionPanels { get; set; } = [];
	public bool ExpansionsAllowed { get; set; } = true;
	#endregion

	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.Intercom;

	#region ADVERTISEMENT INFORMATION
	/// <summary>
	/// Null when no advert time has been set.
	/// </summary>
	public DateTime? LastLivewireAdvert { get; set; }

	#endregion
}

/// <summary>
/// Each of the seven codes is distinct, so GetName maps each of them to exactly one name.
/// </summary>
public static class IntercomTypes
{
	public const int Panel			= 1;
	public const int Beltpack		= 2;
	public const int ExpansionPanel = 3;
	public const int DesktopPanel	= 4;
	public const int ServerOrLink	= 5;
	public const int VirtualPanel	= 6;
	public const int CommentaryPanel = 7;

	public static string GetName(int typeValue)
	{
		// Each known code returns its constant's own name through nameof, so 4 gives
		// "DesktopPanel". Any other value, such as 0 or 8, falls through to "Unknown Type" instead
		// of throwing.
		return typeValue switch
		{
			Panel => nameof(Panel),
			Beltpack => nameof(Beltpack),
			ExpansionPanel => nameof(ExpansionPanel),
			DesktopPanel => nameof(DesktopPanel),
			ServerOrLink => nameof(ServerOrLink),
			VirtualPanel => nameof(VirtualPanel),
			CommentaryPanel => nameof(CommentaryPanel),
			_ => "Unknown Type",
		};
	}
}
