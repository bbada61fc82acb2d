/*
 * Describes one scene as lists of the IDs it covers, with users held as UserMembership objects
 * rather than plain IDs.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class Scene : Model
    {
        public string? ID { get; set; }

        public string? Name { get; set; }

        public List<string>? Intercoms { get; set; }

        public List<string>? GPIs { get; set; }

        public List<string>? GPOs { get; set; }

        public List<string>? Sources { get; set; }

        public List<string>? Destinations { get; set; }

        public List<UserMembership>? Users { get; set; }
    }
}
