using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

/// <summary>
/// GetGpoFixedFunction returns the first entry matching intercom, function and scene, or null. A
/// null sceneId matches only entries with a null SceneId.
/// </summary>
public class GpoFixedFunctionList : List<GpoFixedFunction>, ICommandStringMappable
{
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.GpoFixedFunction;

	/// <summary>
	/// Returns a Gpo Fixed Function with the specified data
	/// </summary>
	/// <param name="intercomId">Identifies the intercom the function belongs to</param>
	/// <param name="function">Identifies the Fixed Function value</param>
	/// <param name="sceneId">Identifies the scene</param>
	public GpoFixedFunction GetGpoFixedFunction(string intercomId, string function, string sceneId = null) => this.Where(x => x.IntercomId == intercomId && x.Function == function && x.SceneId == sceneId).FirstOrDefault();
}

public class GpoFixedFunction : DataObjectBase, ICommandStringMappable, ISceneMember
{
	public GpoFixedFunction() { }
	/// <summary>
	/// Unlike most of these types, the command has no default here, so new GpoFixedFunction()
	/// always uses the parameterless constructor.
	/// </summary>
	public GpoFixedFunction(ICommand command) : base(command) { }

	#region STRUCTURE VARIABLES

	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.GpoFixedFunction;

	public int? Index { get; set; }
	public string Function { get; set; }
	public string IntercomId { get; set; }
	public bool IsKeyIndexed { get; set; }
	public string SceneId { get; set; }
	public string LastSceneAction { get; set; }

	#endregion
}
