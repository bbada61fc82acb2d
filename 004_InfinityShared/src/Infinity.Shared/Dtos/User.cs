using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// A user credentials record, represents such records known in infinity and is slightly differnt from more traditional username
    /// and password credentials, this record of credentials is referred to case, especially the username but also the password
    /// and also allows admin personnel to loghin to any user record and conduct and change things on behalf of that user
    /// if in error so to speak.
    /// </summary>
    public class User : DataObjectBase, ICommandStringMappable
    {
        /// <summary>
        /// Gets the command string
        /// </summary>
        [JsonIgnore][Ignore] CommandStrings ICommandStringMappable.CommandString => CommandStrings.User;

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the full name.
        /// </summary>
        /// <value>The full name.</value>
        public string FullName { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the salt.
        /// </summary>
        /// <value>The salt.</value>
        public string Salt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [access all].
        /// </summary>
        /// <value><c>true</c> if [access all]; otherwise, <c>false</c>.</value>
        public bool AccessAll { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is locked out.
        /// </summary>
        /// <value><c>true</c> if this instance is locked out; otherwise, <c>false</c>.</value>
        public bool IsLockedOut { get; set; }

        /// <summary>
        /// Gets or sets the login attempts.
        /// </summary>
        /// <value>The login attempts.</value>
        public int LoginAttempts { get; set; }

        /// <summary>
        /// Gets or sets the last failed login attempt.
        /// </summary>
        /// <value>The last failed login attempt.</value>
        public DateTime? LastFailedLoginAttempt { get; set; }

        /// <summary>
        /// Gets or sets the string id of the SignalR Connection
        /// </summary>
        public string? ConnectionId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="User" /> class.
        /// </summary>
        public User() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="User" /> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public User(ICommand command) : base(command) { }
    }
}
