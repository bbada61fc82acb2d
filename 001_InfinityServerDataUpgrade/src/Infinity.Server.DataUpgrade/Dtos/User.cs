/*
 * Describes one user account by username, email, default level, password and salt strings,
 * together with a list of scene IDs.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class User : Model
    {
        public string? LastSceneAction { get; set; }

        public string? ID { get; set; }

        public string? Password { get; set; }

        public string? Email { get; set; }

        public string? Username { get; set; }

        public string? DefaultLevel { get; set; }

        public string? Salt { get; set; }

        public List<string>? Scenes { get; set; }
    }
}
