using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// A collection of <see cref="User"/> instances
    /// </summary>
    public class UserList : List<User>, ICommandStringMappable
    {
        /// <summary>
        /// Gets the command string
        /// </summary>
        [JsonIgnore][Ignore] CommandStrings ICommandStringMappable.CommandString => CommandStrings.User;

        /// <summary>
        /// Gets a User item by id
        /// </summary>
        /// <param name="id">The id of the user account.</param>
        /// <returns>Returns a User item, if not found returns null</returns>
        public User? GetUser(string id)
        {
            // Exact, case-sensitive Id match. Returns the first user if Ids repeat, or null.
            return this.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Gets a user item by it's username
        /// </summary>
        /// <param name="username">The name of the user</param>
        /// <returns>Returns a User item, else returns null</returns>
        public User? GetUserByUsername(string username)
        {
            // Case-insensitive through ToLower in the current culture, so "Admin" matches "admin".
            // A null username matches a user whose Username is null, because both sides become
            // null.
            return this.FirstOrDefault(x => x.Username?.ToLower() == username?.ToLower());
        }
    }
}
