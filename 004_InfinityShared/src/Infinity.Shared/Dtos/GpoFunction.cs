using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

/// <summary>
/// The output counterpart of GpiFunctionList. Every lookup returns a lazy query filtered by exact
/// SceneId equality, and a null scene finds only entries with a null SceneId.
/// GetGpoFunctionsByTriggerAndOut needs all four fields equal, and a null argument matches only a
/// null field.
/// </summary>
public class GpoFunctionList : List<GpoFunction>, ICommandStringMappable
{
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.GpoFunction;

	/// <summary>
	/// Returns the Gpo function with the specified intercom and index
	/// </summary>
	/// <param name="intercomId">Identifies the intercom</param>
	/// <param name="index">Identifies the gpi index</param>
	/// <param name="sceneId">Identifies the scene if scenes are being used</param>
	public IEnumerable<GpoFunction> GetGpoFunctionByIntercomIndex(string intercomId, string index, string sceneId) => this.Where(x => x.IntercomId == intercomId && x.Index == index && x.SceneId == sceneId);

	/// <summary>
	/// Returns the gpi with the specified id
	/// </summary>
	/// <param name="id">Identifies the gpi function</param>
	/// <param name="scene">Identifies the scene if scenes are being used</param>
	public IEnumerable<GpoFunction> GetGpoFunction(string id, string scene) => this.Where(x => x.Id == id && x.SceneId == scene);

	/// <summary>
	/// Returns a list of Gpo functions with the specified intercom id and scene
	/// </summary>
	/// <param name="id">Identifies the intercom</param>
	/// <param name="scene">Identifies the scene</param>
	public IEnumerable<GpoFunction> GetGpoFunctionsByIntercomId(string id, string scene = null) => this.Where(x => x.IntercomId == id && x.SceneId == scene);

	/// <summary>
	/// Returns a list of gpo function with the specified paramters.
	/// </summary>
	public IEnumerable<GpoFunction> GetGpoFunctionsByTriggerAndOut(string intercomId, string scene, string trigger, string functionOut) => this.Where(x => x.IntercomId == intercomId && x.SceneId == scene && x.Trigger == trigger && x.Out == functionOut);
}

public class GpoFunction : DataObjectBase, ISceneMember, ICommandStringMappable, INodeChild
{
	/// <summary>
	/// new GpoFunction() binds to the parameterless constructor below, not to this one with a null
	/// command.
	/// </summary>
	public GpoFunction(ICommand command = null) : base(command) { }
	public GpoFunction() { }

	#region STRUCTURE VARIABLES

	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.GpoFunction;

	public string LastSceneAction { get; set; }
	/// <summary>
	/// Compared as text by GetGpoFunctionByIntercomIndex, so "1" and "01" are different indexes.
	/// </summary>
	public string Index { get; set; }
	public string Trigger { get; set; }
	public string Out { get; set; }
	public string Mode { get; set; }
	public int? OutInactiveValue { get; set; }
	public int? OutActiveValue { get; set; }
	public string IntercomId { get; set; }
	public string SceneId { get; set; }
	public bool IsIntercom {get; set;}
	public string Node { get; set; }
	public int? Pin { get; set; }
	public int? Port { get; set; }
	public bool? IsAssignedToTalk { get; set; }
	public bool? IsAssignedtoListen { get; set; }

	#endregion
}
