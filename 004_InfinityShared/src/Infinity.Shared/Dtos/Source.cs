using System.Net;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// Represents a node output stream, supplying the necessary SDP description required to router the stream
    /// Sources can also be assigned to scenes.
    /// </summary>
    public class Source : DataObjectBase, ICommandStringMappable, ISceneMember, IZoneMember, INamed, IChannel, INodeChild, IColoured
	{
        /// <summary>
        /// The multicast address associated with the Livewire channel
        /// </summary>
        private string multicastAddress;

        /// <summary>
        /// Number in the range 30001-61000 usually comes from a multicast address
        /// </summary>
        private int? channelNumber;

        private bool voxOn = false;

        /// <summary>
        /// Returns the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.Source;

        /// <summary>
        /// Gets or sets the last scene action.
        /// </summary>
        /// <value>The last scene action.</value>
        public string? LastSceneAction { get; set; }

        /// <summary>
        /// When true this source can be seen to represent an intercom
        /// </summary>
        public bool IsIntercom { get; set; }

        /// <summary>
        /// Gets the scene identifier this property is not save in files
        /// the DataIoService's Load function sets this value when loading files is complete
        /// </summary>
        public string? SceneId { get; set; }

        /// <summary>
        /// Node identifies the device, this is required in all cases as all sources come from a device.
        /// </summary>
        public string? Node { get; set; }

        /// <summary>
        /// Gets or sets the SDP of the stream.
        /// </summary>
        /// <value>The name.</value>
        public string? SDP { get; set; }

        public string? BackgroundColour { get; set; }

        public string? ForegroundColour { get; set; }

        /// <summary>
        /// As a user may only know the channel number, this property can be used to set the multicast address
        /// if its known by the channel number.
        /// </summary>
        public string? MulticastAddress
        {
            get
            {
                return multicastAddress;
            }
            set
            {
                SetMulticastChannel(value);
            }
        }        

        /// <summary>
        /// Gets or sets a value indicating whether [vox on].
        /// </summary>
        /// <value><c>true</c> if [vox on]; otherwise, <c>false</c>.</value>
        public bool VoxOn
        {
            get
            {
                return voxOn;
            }

            set
            {
                voxOn = value;

                if (VoxThreshold == null)
                {
                    VoxThreshold = -48;
                }

                if (VoxDelay == null)
                {
                    VoxDelay = 1;
                }
            }
        }

        /// <summary>
        /// Indicate whether the stream is enabled at the output device
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// The stream's bitrate in bits per second.
        /// </summary>
        public int BitRate { get; set; }

        /// <summary>
        /// The channel number that is ranged in the islandwide network channel number range
        /// <see cref="Channel"/>
        /// </summary>
        public int? Channel
        {
            get => channelNumber;
            set
            {
                if (value.HasValue && value != channelNumber)
                {
                    SetMulticastAddress(value);
                }
                else
                {
                    channelNumber = value;
                }
            }
        }

        /// <summary>
        /// The identifier assigned to any non livewire sources outputted from infinity,
        /// identifies the specific stream output amongst others
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Temporary sourcecs are any sources that are generated internally, like DVS or node counts etc..
        /// </summary>        
        public bool IsTemp { get; set; }

        /// <summary>
        /// Controls whether the gating indication is displayed on GUIs or not  - useful for hiding 
        /// indicators on certain partylines
        /// </summary>
        public bool VoxIndicaton { get; set; } = true;

        /// <summary>
        /// This property indicates that VOX gating is enabled
        /// </summary>
        public bool VoxGating { get; set; }

        /// <summary>
        /// The delay before the Vox is released after the source stream has gone quiet - caters for natural pauses etc..
        /// measured in seconds
        /// </summary>
        public float? VoxDelay { get; set; }

        /// <summary>
        /// The decibel sound level measured against that trigger gating of the source stream,
        /// the threshold is negative and approximately measured in DB's the speaking threshold can be estimated between -12 and -48
        /// </summary>
        public int? VoxThreshold { get; set; }

        /// <summary>
        /// This function derives the channel number corresponding to the multicast address supplied
        /// </summary>
        /// <param name="multicastAddress">The livewire multicast address</param>
        private void SetMulticastChannel(string? multicastAddress)
        {
            this.multicastAddress = multicastAddress;

            if (!string.IsNullOrEmpty(multicastAddress))
            {
                multicastAddress = multicastAddress.Replace("\"", string.Empty);

                if (IPAddress.TryParse(multicastAddress, out var address))
                {
                    channelNumber = address?.ToLivewireChannel();
                }
            }
            else
            {
                channelNumber = null;
            }
        }

        private void SetMulticastAddress(int? channelNumber)
        {
            this.channelNumber = channelNumber;

            if (channelNumber.HasValue)
            {
                this.channelNumber = channelNumber;
                multicastAddress = ((int)channelNumber).ToLivewireAddress().ToString();
            }
            else
            {
                multicastAddress = null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Source" /> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public Source(ICommand? command = null) : base(command) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Source" /> class.
        /// </summary>
        public Source() { }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString() => $"{channelNumber},{Name}";       
    }
}
