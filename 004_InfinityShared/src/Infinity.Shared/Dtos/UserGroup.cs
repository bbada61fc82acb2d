using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// A group of users, the permissions its members have and the objects they may see and control.
    /// </summary>
    public class UserGroup : DataObjectBase, ICommandStringMappable
    {
        /// <summary>
        /// Gets the command string
        /// </summary>
        [JsonIgnore][Ignore] CommandStrings ICommandStringMappable.CommandString => CommandStrings.UserGroup;

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether members of this group are administrators.
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether members of this group can access all objects.
        /// </summary>
        public bool IsSuper { get; set; }

        public bool CanAddGroups { get; set; }
        public bool CanEditGroups { get; set; }
        public bool CanDeleteGroups { get; set; }
        public bool CanAddIfbs { get; set; }
        public bool CanEditIfbs { get; set; }
        public bool CanDeleteIfbs { get; set; }
        public bool CanAddPartylines { get; set; }
        public bool CanEditPartylines { get; set; }
        public bool CanDeletePartylines { get; set; }
        public bool CanAddVirtualPorts { get; set; }
        public bool CanEditVirtualPorts { get; set; }
        public bool CanDeleteVirtualPorts { get; set; }
        public bool CanAddScenes { get; set; }
        public bool CanEditScenes { get; set; }
        public bool CanDeleteScenes { get; set; }
        public bool CanSetScenes { get; set; }
        public bool CanAddZones { get; set; }
        public bool CanEditZones { get; set; }
        public bool CanDeleteZones { get; set; }
        public bool CanSetZones { get; set; }

        /// <summary>
        /// Gets or sets the ids of the users in this group.
        /// </summary>
        public List<string> Users { get; set; } = new();

        public List<string> Groups { get; set; } = new();
        public List<string> Ifbs { get; set; } = new();
        public List<string> Intercoms { get; set; } = new();
        public List<string> Nodes { get; set; } = new();
        public List<string> Partylines { get; set; } = new();
        public List<string> Scenes { get; set; } = new();
        public List<string> Zones { get; set; } = new();
        public List<string> Sources { get; set; } = new();
        public List<string> Destinations { get; set; } = new();
        public List<string> GpiPorts { get; set; } = new();
        public List<string> GpoPorts { get; set; } = new();
        public List<string> VirtualPorts { get; set; } = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="UserGroup" /> class.
        /// </summary>
        public UserGroup() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserGroup" /> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public UserGroup(ICommand command) : base(command) { }
    }
}
