/*
 * Holds Ifb records and a list type for finding them by id and scene. Lookups match SceneId
 * exactly, so the default null scene finds only records whose SceneId is null. GetRenderableIfbs
 * treats a null and an empty SceneId alike, and also drops any Ifb whose Destinations list is null
 * or empty. Each Ifb groups intercom ids under integer keys, and ContainsIntercom searches across
 * all of those groups.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

public class IfbList : List<Ifb>, ICommandStringMappable
{
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.Ifb;

	/// <summary>
	/// Returns a Ifb with the specified id
	/// </summary>
	/// <param name="id">Identifies the Ifb</param>
	/// <param name="scene">Identifies the scene</param>
	public Ifb GetIfb(string id, string scene = null) => this.FirstOrDefault(x => x.Id == id && x.SceneId == scene);

	/// <summary>
	/// Returns true if the id exists
	/// </summary>
	/// <param name="id">Identifies the Ifb</param>
	/// <param name="scene">Identifies the scene</param>
	public bool IdExists(string id, string scene = null) => this.FirstOrDefault(x => x.Id == id && x.SceneId == scene) != null;

	/// <summary>
	/// Returns a list of Ifbs ready for rendering
	/// </summary>
	public IEnumerable<Ifb> GetRenderableIfbs() => this.Where(x => x.Destinations != null && x.Destinations.Count != 0 && string.IsNullOrEmpty(x.SceneId));
}

public class Ifb : DataObjectBase, ISceneMember, ICommandStringMappable, IColoured, IZoneMember, INamed
{
	#region ICommandStringMappable

	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.Ifb;

	#endregion

	#region STRUCTURE VARIABLES

	public string LastSceneAction { get; set; }
	public string SceneId { get; set; }
	public string BackgroundColour { get; set; }
	public string ForegroundColour { get; set; }
	/// <summary>
	/// Each integer key maps to its own list of intercom ids, and ContainsIntercom looks through
	/// every one of these lists. A new instance starts with an empty dictionary rather than null.
	/// </summary>
	public Dictionary<int, List<string>> Intercoms { get; set; } = new();
	public string ProgramSource { get; set; }
	public string ReverseSource { get; set; }
	public List<string> Destinations { get; set; } = new();
	public int? Proirity1Dim { get; set; }
	public int? Proirity2Dim { get; set; }
	public int? Proirity3Dim { get; set; }
	public int? Proirity4Dim { get; set; }

	#endregion
	
	#region CONSTRUCTORS

	public Ifb() { }
	public Ifb(ICommand command) : base(command) { }
	
	#endregion

	#region METHODS

	/// <summary>
	/// Returns true as soon as any key's list holds the id. For example, with {1: ["a","b"], 2:
	/// ["c"]} the id "c" is found only after key 1's list has been checked. A null, empty or
	/// whitespace id returns false without searching.
	/// </summary>
	public bool ContainsIntercom(string intercomId)
	{
		var retVal = false;
		if (!string.IsNullOrWhiteSpace(intercomId))
		{
			foreach (var kvp in Intercoms)
			{
				if (kvp.Value.Contains(intercomId))
				{
					retVal = true;
					break;
				}
			}
		}
		return retVal;
	}

	#endregion

	#region CONSTANTS

	[Ignore]
	public const string PRIORITY_PARAMETER = "PRIORITY";

	#endregion
}
