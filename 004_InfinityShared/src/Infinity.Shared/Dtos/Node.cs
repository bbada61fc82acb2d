using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// Represents a Livewire network node, this a device that supports LWRP signalling, and communicates
    /// on the Livewire network
    /// </summary>
    public class Node : DataObjectBase, IDevice, INamed, ITyped, ICommandStringMappable, IZoneMember, ILwrpSource, IColoured
    {
        /// <summary>
        /// Returns the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.Node;

        /// <summary>
        /// The IP address of the node
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// The characterisation if its a source or destination device
        /// </summary>
        public int Type { get; set; } = -2;

        /// <summary>
        /// Is the node online
        /// </summary>
        public bool IsOnline { get; set; }


        /// <summary>
        /// The username to authenticate LWRP requests
        /// </summary>
        public string LwrpUsername { get; set; }

        /// <summary>
        /// The password to authenticate LWRP requests
        /// </summary>
        public string LwrpPassword { get; set; }

        /// <summary>
        /// The firmware version number supplied in MDNS advertisments
        /// </summary>
        public uint? LivewireVersionNumber { get; set; }

        /// <summary>
        /// The port on which LWRP communicates
        /// </summary>
        public int LwrpPort { get; set; }

        /// <summary>
        /// Occurs when device configuration has been set to exclude the device
        /// </summary>
        public bool IsIpExcluded { get; set; }

        /// <summary>
        /// Occurs when issue connecting due to username an or password being refused
        /// </summary>
        public bool IsUnAuthorized { get; set; }

        /// <summary>
        /// Error state if something goes wrong to do with addition
        /// </summary>
        public bool IsErrorState { get; set; }

        /// <summary>
        /// Flag that supplysthat the node should be connected to via a proxy
        /// used to gather stream status data.
        /// </summary>
        public bool UseProxy { get; set; }

        /// <summary>
        /// The last error state message
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Part of IColoured. Nullable, so a node with no colour set carries null. The value is
        /// stored as given and no format is checked here.
        /// </summary>
        public string? BackgroundColour { get; set; }

        /// <summary>
        /// Part of IColoured, like BackgroundColour. It is nullable and stored unvalidated.
        /// </summary>
        public string? ForegroundColour { get; set; }

        /// <summary>
        /// This is the last time the node advertised.
        /// This is valuable information because if its a couple minutes old it could indicate
        /// a switch is not passing the mdns protocol.
        /// </summary>
        public DateTime? LastLivewireAdvert { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Node" /> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public Node(ICommand? command = null) : base(command) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Node" /> class.
        /// </summary>
        public Node() { }
    }
}
