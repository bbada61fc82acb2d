/*
 * Describes one user group by name, with lists of user and scene IDs and a nullable system-group
 * flag.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class UserGroup : Model
    {
        public string? LastSceneAction { get; set; }

        public string? ID { get; set; }

        public string? Name { get; set; }

        public List<string>? Users { get; set; }

        public List<string>? Scenes { get; set; }

        public bool? IsSystemGroup { get; set; }
    }
}
