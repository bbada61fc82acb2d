/*
 * Contract linking an item to a scene and its last scene action.
 */
namespace Infinity.Shared.Dtos;
public interface ISceneMember
{
    string Id { get; set; }
    string SceneId { get; set; }
    string LastSceneAction { get; set; }
}
