using Infinity.Shared.Dtos.Attributes;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// A list of Zones
    /// </summary>
    public class ZoneList : List<Zone>, ICommandStringMappable
    {
        /// <summary>
        /// Gets the command string.
        /// </summary>
        [JsonIgnore][Ignore] CommandStrings ICommandStringMappable.CommandString => CommandStrings.Zone;

        /// <summary>
        /// Gets the zone.
        /// </summary>
        /// <param name="id">The zone identifier</param>
        /// <returns>Zone.</returns>
        public Zone? GetZone(string id)
        {
            // Exact, case-sensitive Id match. Returns the first zone if Ids repeat, or null.
            return this.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Idexists.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>bool.</returns>
        public bool IdExists(string id)
        {
            // True when at least one zone has this exact Id.
            return this.FirstOrDefault(x => x.Id == id) != null;
        }

        /// <summary>
        /// Gets the zones that the item is member of.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>IEnumerable&lt;Zone&gt;.</returns>
        public IEnumerable<Zone> GetZoneMembership(IDataObject item)
        {
            // Lazy. Matches on MemberId only, not CommandString, so a member of another kind with
            // the same id also counts. Zones with null Members are skipped.
            return this.Where(x => x.Members != null && x.Members.Any(s => s.MemberId == item.Id));
        }

        /// <summary>
        /// Checks the zone membership
        /// </summary>
        /// <param name="item">An <see cref="IDataObject"/> item to lookup</param>
        /// <returns>Returns a <see cref="bool"/></returns>
        public bool CheckZoneMembership(IDataObject item)
        {
            // Same id-only test as GetZoneMembership, stopping at the first zone that matches.
            return this.Any(x => x.Members != null && x.Members.Any(s => s.MemberId == item.Id));
        }
    }
}
