using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

/// <summary>
/// KeyExists ignores SceneId, so a key with the same intercom and index in any scene counts. A null
/// index matches keys whose Index is null. GetKeysByIntercom sorts by Index with null indexes
/// first. GetKey and GetKeyByIntercomAndIndex have no scene default, so pass null for scene-less
/// keys.
/// </summary>
public class IntercomKeyList : List<Key>, ICommandStringMappable
{
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.Key;

	/// <summary>
	/// Returns a Key with the specified id
	/// </summary>
	/// <param name="id">Identifies the Key</param>
	/// <param name="scene">Identifies the secne</param>
	public Key GetKey(string id, string scene) => this.FirstOrDefault(x => x.Id == id && x.SceneId == scene);

	/// <summary>
	/// Returns true if the index exists
	/// </summary>
	/// <param name="index">The index</param>
	/// <param name="intercomId">identifies the intercom</param>
	public bool KeyExists(int? index, string intercomId) => this.FirstOrDefault(x => x.Index == index && x.IntercomId == intercomId) != null;

	/// <summary>
	/// Returns a Key with the specified IntercomId and Index
	/// </summary>
	/// <param name="intercomId">Identifies the Intercom</param>
	/// <param name="index">Identifies the Index</param>
	/// <param name="scene">Identifies the applicable scene</param>
	public Key GetKeyByIntercomAndIndex(string intercomId, int? index, string scene) => this.FirstOrDefault(x => x.IntercomId == intercomId && x.Index == index && x.SceneId == scene);

	/// <summary>
	/// Returns all the keys of an Intercom
	/// </summary>
	/// <param name="intercomId">The intercom id</param>
	public IEnumerable<Key> GetKeysByIntercom(string intercomId, string scene) => this.Where(x => x.IntercomId == intercomId && x.SceneId == scene).OrderBy(x => x.Index);

	/// <summary>
	/// Initializes a new instance of the <see cref="IntercomKeyList" /> class.
	/// </summary>
	public IntercomKeyList()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="IntercomKeyList" /> class.
	/// </summary>
	public IntercomKeyList(IEnumerable<Key> collection) : base(collection)
	{ 
	}
}
