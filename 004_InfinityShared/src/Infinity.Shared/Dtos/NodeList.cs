/*
 * Holds Node items as a plain list and looks them up by Id with linear scans.
 */
using Infinity.Shared.Dtos.Attributes;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    public class NodeList : List<Node>, ICommandStringMappable
    { 
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.Node;
        /// <summary>
        /// Returns the first match if Ids repeat, or null when none matches.
        /// </summary>
        public Node? GetNode(string id) => this.FirstOrDefault(x => x.Id == id);
        public bool IdExists(string id) => this.FirstOrDefault(x => x.Id == id) != null;
    }
}
