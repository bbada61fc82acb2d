using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// An item collected from SAP broadcasting, gathering external SAP stream information
    /// including the SDP string as well
    /// </summary>
    public class SapSource : DataObjectBase, ICommandStringMappable, IZoneMember
    {
        /// <summary>
        /// Returns the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.Source;

        /// <summary>
        /// Gets or sets the stream multicast address, if its known.
        /// </summary>
        /// <value>The multi cast address.</value>
        public string? MulticastAddress { get; set; }

        /// <summary>
        /// Gets or sets the channel number.
        /// </summary>
        /// <value>The channel.</value>
        public int? Channel { get; set; }

        /// <summary>
        /// Gets or sets the sdp.
        /// </summary>
        /// <value>The sdp.</value>
        public string? SDP { get; set; }

        /// <summary>
        /// Gets or sets the originating source device.
        /// </summary>
        /// <value>The source.</value>
        public string? SourceAddress { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SapSource" /> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public SapSource(ICommand? command = null) : base(command) { }        

        /// <summary>
        /// Initializes a new instance of the <see cref="SapSource" /> class.
        /// </summary>
        public SapSource() { }        
    }
}
