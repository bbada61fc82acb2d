using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

/// <summary>
/// Holds GPI functions for every scene at once. All lookups compare SceneId with ==, so a null
/// scene matches only entries whose SceneId is null, never an empty string. Results are lazy Where
/// queries: they reflect the list when enumerated, and adding or removing items during enumeration
/// throws.
/// </summary>
public class GpiFunctionList : List<GpiFunction>, ICommandStringMappable
{
	/// <summary>
	/// This value is the same for every instance, so it is left out of JSON.
	/// </summary>
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.GpiFunction;

	/// <summary>
	/// Returns the gpi function with the specified intercom and index
	/// </summary>
	/// <param name="intercomId">Identifies the intercom</param>
	/// <param name="index">Identifies the gpi index</param>
	/// <param name="sceneId">Identifies the scene</param>
	public IEnumerable<GpiFunction> GetGpiFunctionByIntercomIndex(string intercomId, string index, string sceneId) => this.Where(x => x.IntercomId == intercomId && x.Index == index && x.SceneId == sceneId);

	/// <summary>
	/// Returns the Gpi function with the specified intercom and trigger
	/// </summary>
	/// <param name="intercomId">Identifies the intercom</param>
	/// <param name="trigger">Identifies the gpi trigger</param>
	/// <param name="sceneId">Identifies the scene</param>
	public IEnumerable<GpiFunction> GetGpiFunctionByIntercomTrigger(string intercomId, string trigger, string sceneId) => this.Where(x => x.IntercomId == intercomId && x.Trigger == trigger && x.SceneId == sceneId);

	/// <summary>
	/// Returns the gpi with the specified id
	/// </summary>
	/// <param name="id">Identifies the gpi function</param>
	/// <param name="scene">Identifies the scene</param>
	public IEnumerable<GpiFunction> GetGpiFunction(string id, string scene) => this.Where(x => x.Id == id && x.SceneId == scene);

	/// <summary>
	/// Returns a list of Gpi functions with the specified intercom id and scene
	/// </summary>
	/// <param name="id">Identifies the intercom</param>
	/// <param name="scene">Identifies the scene</param>
	public IEnumerable<GpiFunction> GetGpiFunctionsByIntercomId(string id, string scene = null) => this.Where(x => x.IntercomId == id && x.SceneId == scene);

	/// <summary>
	/// Returns a list of gpi function with the specified paramters.
	/// </summary>
	public IEnumerable<GpiFunction> GetGpiFunctionsByTriggerAndOut(string intercomId, string scene, string trigger, string functionOut) => this.Where(x => x.IntercomId == intercomId && x.SceneId == scene && x.Trigger == trigger && x.Out == functionOut);
}

public class GpiFunction : DataObjectBase, ISceneMember, ICommandStringMappable, INodeChild
{
	/// <summary>
	/// new GpiFunction() binds to the parameterless constructor below, not to this one with a null
	/// command.
	/// </summary>
	public GpiFunction(ICommand command = null) : base(command) { }
	public GpiFunction() { }

	#region STRUCTURE VARIABLES

	public string LastSceneAction { get; set; }
	/// <summary>
	/// Kept as a string and compared as text by the index lookup, so "1" and "01" are different
	/// indexes.
	/// </summary>
	public string Index { get; set; }
	public string Trigger { get; set; }
	public string Out { get; set; }
	public string Mode { get; set; }
	public int? OutInactiveValue { get; set; }
	public int? OutActiveValue { get; set; }
	public string IntercomId { get; set; }
	public bool IsIntercom {get; set;}
	public string SceneId { get; set; }
	public int? Pin { get; set; }
	public int? Port { get; set; }
	public string Node { get; set; }
	public bool? IsAssignedToTalk { get; set; }
	public bool? IsAssignedtoListen { get; set; }
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.GpiFunction;

	#endregion
}
