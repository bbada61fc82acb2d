/*
 * Describes one audio source on a node, with its channel, its multicast address and its vox
 * settings all stored as strings.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class Source : Model
    {
        public string? LWRP { get; set; }

        public string? LastSceneAction { get; set; }

        public string? ID { get; set; }

        public string? NodeID { get; set; }

        public string? Node { get; set; }

        public string? Channel { get; set; }

        public string? Name { get; set; }

        public string? Scene { get; set; }

        public string? Index { get; set; }

        public string? MulticastAddress { get; set; }

        public string? VoxOn { get; set; }

        public string? VoxThreshold { get; set; }

        public string? VoxDelay { get; set; }

        public string? VoxIndication { get; set; }

        public string? VoxGating { get; set; }

        /// <summary>
        /// Computed with no setter: true only when VoxOn is exactly "1", so "0", "true" or null all
        /// give false, and the result is never null.
        /// </summary>
        public bool? ContainsVox => VoxOn == "1";

        public bool? IsTemp { get; set; }

        public bool? IsEnabled { get; set; }
    }
}
