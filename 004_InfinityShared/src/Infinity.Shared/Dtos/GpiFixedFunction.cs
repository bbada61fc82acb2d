/*
 * Records which GPI fixed function is assigned to an intercom in a scene, with an optional index
 * and a key-indexed flag, plus a list type that finds the assignment for a given intercom,
 * function and scene.
 */
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

public class GpiFixedFunctionList : List<GpiFixedFunction>, ICommandStringMappable
{
    [JsonIgnore]
    [Ignore]
    public CommandStrings CommandString => CommandStrings.GpiFixedFunction;

    /// <summary>
    /// All three values must match exactly. The default null scene only matches entries with no
    /// SceneId, and no match returns null.
    /// </summary>
    public GpiFixedFunction GetGpiFixedFunction(string intercomId, string function, string sceneId = null)
    {
        return this.Where(x => x.IntercomId == intercomId && x.Function == function && x.SceneId == sceneId).FirstOrDefault();
    }
}

public class GpiFixedFunction(ICommand? command) : DataObjectBase(command), ICommandStringMappable, ISceneMember
{
    public GpiFixedFunction() : this(null)
    {
    }

    [JsonIgnore]
    [Ignore]
    public new CommandStrings CommandString => CommandStrings.GpiFixedFunction;

    public int? Index { get; set; }
    public string? Function { get; set; }
    public string? IntercomId { get; set; }
    public bool IsKeyIndexed { get; set; }
    public string? SceneId { get; set; }
    public string? LastSceneAction { get; set; }
}
