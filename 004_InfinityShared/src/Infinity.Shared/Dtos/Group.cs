using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

/// <summary>
/// IdExists is true exactly when GetGroup would return non-null. GetRenderableGroups keeps only
/// live groups, meaning a null or empty SceneId, that have at least one destination. A null
/// Destinations list is skipped rather than throwing.
/// </summary>
public class GroupList : List<Group>, ICommandStringMappable
{
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.Group;

	/// <summary>
	/// Returns a Group with the specified id
	/// </summary>
	/// <param name="id">Identifies the Group</param>
	/// <param name="scene">Identifies the scene</param>
	public Group GetGroup(string id, string scene = null) => this.FirstOrDefault(x => x.Id == id && x.SceneId == scene);

	/// <summary>
	/// Returns true if the id exists
	/// </summary>
	/// <param name="id">Identifies the Group</param>
	/// <param name="scene">Identifies the scene</param>
	public bool IdExists(string id, string scene = null) => this.FirstOrDefault(x => x.Id == id && x.SceneId == scene) != null;

	/// <summary>
	/// Returns a list of Groups ready for rendering
	/// </summary>
	public IEnumerable<Group> GetRenderableGroups() => this.Where(x => x.Destinations != null && x.Destinations.Count != 0 && string.IsNullOrEmpty(x.SceneId));
}

public class Group : DataObjectBase, ISceneMember, ICommandStringMappable, IColoured, IZoneMember, INamed
{
	public Group() { }
	public Group(ICommand command) : base(command) { }

	#region STRUCTURE VARIABLES

	public string LastSceneAction { get; set; }
	public string SceneId { get; set; }
	public int? GetVolume { get; set; }
	public RoleTL? T { get; set; }
	public RoleTL? L { get; set; }
	public string BackgroundColour { get; set; }
	public string ForegroundColour { get; set; }
	/// <summary>
	/// These lists start empty, but a setter can still assign null, which is why rendering checks
	/// Destinations for null.
	/// </summary>
	public List<string> VirtualPorts { get; set; } = [];
	public List<string> Intercoms { get; set; } = [];
	public List<string> Sources { get; set; } = [];
	public List<string> Destinations { get; set; } = [];
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.Group;

	#endregion
}
