/*
 * Links one member, by ID and member type, to a permission string.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class UserMembership : Model
    {
        public string? LastSceneAction { get; set; }

        public string? MemberType { get; set; }

        public string? ID { get; set; }

        public string? Permission { get; set; }
    }
}
