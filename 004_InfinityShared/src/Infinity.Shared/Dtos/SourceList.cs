/*
 * Looks up Source items in a plain list by id, channel, multicast address, or node and index. Each
 * lookup is a linear scan that returns the first match or null. Most lookups also require an exact
 * SceneId match, so the default null scene finds only sources whose SceneId is null, not those
 * whose SceneId is empty.
 */
using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{  
    /// <summary>
    /// Represents a collection of <see cref="Source"/> items
    /// </summary>
    public class SourceList : List<Source>, ICommandStringMappable
    {
        /// <summary>
        /// Returns the command string.
        /// </summary>
        [JsonIgnore][Ignore] public CommandStrings CommandString => CommandStrings.Source;

        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="scene">The scene.</param>
        /// <returns>Source.</returns>
        public Source? GetSource(string id, string scene = null)
        {
            return this.FirstOrDefault(x => x.Id == id && x.SceneId == scene);
        }

        /// <summary>
        /// Matches on channel and name together; a null channelNumber matches only sources that
        /// have no channel.
        /// </summary>
        public Source? MatchSource(int? channelNumber, string name, string sceneId = null)
        {
            return this.FirstOrDefault(x => x.Channel == channelNumber && x.Name == name && x.SceneId == sceneId);
        }

        /// <summary>
        /// Unlike the other lookups, sceneId has no default and must be passed, even when it is
        /// null.
        /// </summary>
        public Source? GetSourceByNodeAndInex(string nodeId, int index, string sceneId)
        {
            return this.FirstOrDefault(x => x.Node == nodeId && x.Index == index && x.SceneId == sceneId);
        }

        public Source? MatchSourceByChannelOnly(int? channelNumber, string sceneId = null)
        {
            return this.FirstOrDefault(x => x.Channel == channelNumber  && x.SceneId == sceneId);
        }

        public Source? MatchSourceByMulticastAddressOnly(string multicastAddress, string sceneId = null)
        {
            return this.FirstOrDefault(x => x.MulticastAddress == multicastAddress && x.SceneId == sceneId);
        }

        /// <summary>
        /// This temp lookup treats null and empty SceneId alike, so only temp sources with no scene
        /// match.
        /// </summary>
        public Source? MatchTempSourceByChannelOnly(int? channelNumber)
        {
            return this.FirstOrDefault(x => x.Channel == channelNumber && x.IsTemp && string.IsNullOrEmpty(x.SceneId));
        }

        public Source? MatchTempSourceByMulticastAddressOnly(string multicastAddress, string sceneId = null)
        {
            return this.FirstOrDefault(x => x.IsTemp && x.MulticastAddress == multicastAddress && x.SceneId == sceneId);
        }
    }
}
