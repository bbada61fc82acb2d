using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// Represents a link to some resource be it a web page or an api etc..
    /// </summary>
    public class WebLink : DataObjectBase, ICommandStringMappable, INamed, IColoured, ITyped
    {
        /// <summary>
        /// Returns the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.WebLink;

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        public string? Address { get; set; }

        /// <summary>
        /// Gets or sets the background colour.
        /// </summary>
        /// <value>The background colour.</value>
        public string? BackgroundColour { get; set; }

        /// <summary>
        /// Gets or sets the foreground colour.
        /// </summary>
        /// <value>The foreground colour.</value>
        public string? ForegroundColour { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show preview in keys].
        /// </summary>
        /// <value><c>true</c> if [show preview in keys]; otherwise, <c>false</c>.</value>
        public bool ShowPreviewInKeys { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [was configuration created].
        /// </summary>
        /// <value><c>true</c> if [was configuration created]; otherwise, <c>false</c>.</value>
        public bool WasConfigCreated { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string? Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string? Password { get; set; }

        /// <summary>
        /// Controls whether the http proxy should be used instead of fetching directly
        /// </summary>
        /// <value><c>true</c> if [use proxy]; otherwise, <c>false</c>.</value>
        public bool UseProxy { get; set; }

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public int Type { get; set; } = -2;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebLink" /> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public WebLink(ICommand? command = null) : base(command) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebLink" /> class.
        /// </summary>
        public WebLink() { }        
    }
}
