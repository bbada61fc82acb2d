using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// A collection of <see cref="UserGroup" /> items
    /// </summary>
    public class UserGroupList : List<UserGroup>, ICommandStringMappable
    {
        /// <summary>
        /// Gets the command string
        /// </summary>
        [JsonIgnore][Ignore] CommandStrings ICommandStringMappable.CommandString => CommandStrings.UserGroup;

        /// <summary>
        /// Gets the user group.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>UserGroup.</returns>
        public UserGroup? GetUserGroup(string id)
        {
            // Exact, case-sensitive Id match. Returns the first group if Ids repeat, or null.
            return this.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Lazy, so groups are tested only when the result is enumerated.
        /// </summary>
        public IEnumerable<UserGroup> GetUserGroupsByUserId(string userId)
        {
            // A group matches when its Users holds this exact user id.
            return this.Where(x => x.Users.Contains(userId));
        }


    }
}
