using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

/// <summary>
/// GetGpiPort returns the first match or null. Its default null scene matches only ports whose
/// SceneId is null. GetGpisByNodeId has no scene default and compares Node to the given id exactly.
/// </summary>
public class GpiPortList : List<GpiPort>, ICommandStringMappable
{
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.GpiPort;

	/// <summary>
	/// Returns a GpiPort with the specified id
	/// </summary>
	/// <param name="id">Identifies the GpiPort</param>
	/// <param name="scene">Identifies the scene if scenes are in use</param>
	public GpiPort GetGpiPort(string id, string scene = null) => this.FirstOrDefault(x => x.Id == id && x.SceneId == scene);

	/// <summary>
	/// Returns a list of GpiPorts associated with the specified node id. 
	/// </summary>
	/// <param name="id">Identifies the node</param>
	/// <param name="scene">Identifies the scene is scening is in use</param>
	public IEnumerable<GpiPort> GetGpisByNodeId(string id, string scene) => this.Where(x => x.Node == id && x.SceneId == scene);
}

public class GpiPort : DataObjectBase, ICommandStringMappable, ISceneMember, IZoneMember, INodeChild
{
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.GpiPort;

	#region STRUCTURE VARIABLES

	public string LastSceneAction { get; set; }
	public string Node { get; set; }
	/// <summary>
	/// Unlike GpiFunction.Index, this is an int.
	/// </summary>
	public int Index { get; set; }
	public string SceneId { get; set; }
	public bool IsTemp { get; set; }
	public bool IsIntercom { get; set; }
	public GpiPinStates Pin1 { get; set; }
	public GpiPinStates Pin2 { get; set; }
	public GpiPinStates Pin3 { get; set; }
	public GpiPinStates Pin4 { get; set; }
	public GpiPinStates Pin5 { get; set; }

	#endregion

	/// <summary>
	/// new GpiPort() binds to the parameterless constructor below, not to this one.
	/// </summary>
	public GpiPort(ICommand command = null) : base(command) { }
	public GpiPort() { }
}
