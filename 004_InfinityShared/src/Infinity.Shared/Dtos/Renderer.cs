using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// Represents a component that is responsible for taking input routes and producing 
    /// an output stream
    /// </summary>
    public class Renderer : DataObjectBase, ICommandStringMappable
    {
        /// <summary>
        /// The group render mode, that gracefully deals with switch failures, for when one device fails,
        /// a near instantaneous switch to the next in the device list.
        /// </summary>
        public const string Group = "group";

        /// <summary>
        /// The ifb render mode.
        /// </summary>
        public const string Ifb = "ifb";

        /// <summary>
        /// The party render mode.
        /// </summary>
        public const string PartyLine = "party";

        /// <summary>
        /// The virtual port render mode
        /// </summary>
        public const string VirtualPort = "vp";

        /// <summary>
        /// Gets or sets the destinations.
        /// </summary>
        /// <value>The destinations.</value>
        public List<string> Destinations { get; set; } = new List<string>();

        /// <summary>
        /// Gets the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.Renderer;

        /// <summary>
        /// Determines if SAP is enabled, if this is set all cu slots are populated with the appropriate values
        /// it doesn't matter if the are enabled or disabled on the device, this does not prevent CU slots from being set
        /// </summary>
        public bool SapEnabled { get; set; }

        /// <summary>
        /// Gets or sets the device id.
        /// </summary>
        /// <value>The device id.</value>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public RendererDeviceTypes DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the cu list.
        /// </summary>
        /// <value>The cu list.</value>
        public Dictionary<RendererCUTypes, List<string>> CuList { get; set; } = new Dictionary<RendererCUTypes, List<string>>();

        /// <summary>
        /// Rendereds the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        public Renderer(ICommand command) : base(command) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Renderer" /> class.
        /// </summary>
        public Renderer() { }
    }
}
