using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

/// <summary>
/// GetGpoPort yields the first match or null. With the default null scene it finds only ports whose
/// SceneId is null. GetGposByNodeId is lazy and compares Node exactly.
/// </summary>
public class GpoPortList : List<GpoPort>, ICommandStringMappable
{
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.GpoPort;

	/// <summary>
	/// Returns a GpoPort with the specified data
	/// </summary>
	/// <param name="id">Identifies the GpoPort</param>
	/// <param name="scene">Identifies the scene</param>
	public GpoPort GetGpoPort(string id, string scene = null) => this.FirstOrDefault(x => x.Id == id && x.SceneId == scene);

	/// <summary>
	/// Returns a list of GpoPorts associated with the specified node id
	/// </summary>
	/// <param name="id">Identifies the node</param>
	/// <param name="scene">Identifies the scene</param>
	public IEnumerable<GpoPort> GetGposByNodeId(string id, string scene) => this.Where(x => x.Node == id && x.SceneId == scene);
}

public class GpoPort : DataObjectBase, ICommandStringMappable, ISceneMember, IZoneMember, INodeChild
{
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.GpoPort;

	#region STRUCTURE VARIABLES

	public string LastSceneAction { get; set; }
	public string Node { get; set; }
	/// <summary>
	/// An int here, while GpoFunction.Index is a string.
	/// </summary>
	public int Index { get; set; }
	public string SceneId { get; set; }
	public bool IsTemp { get; set; }
	public bool IsIntercom { get; set; }
	public GpoPinStates Pin1 { get; set; }
	public GpoPinStates Pin2 { get; set; }
	public GpoPinStates Pin3 { get; set; }
	public GpoPinStates Pin4 { get; set; }
	public GpoPinStates Pin5 { get; set; }

	#endregion

	/// <summary>
	/// new GpoPort() binds to the parameterless constructor below.
	/// </summary>
	public GpoPort(ICommand command = null) : base(command) { }
	public GpoPort() { }
}
