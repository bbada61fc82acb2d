/*
 * Describes one GPI port on a node, holding five pin values as separate strings plus its index and
 * scene link.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class GPIPort : Model
    {
        public string? LastSceneAction { get; set; }

        public string? ID { get; set; }

        public string? NodeID { get; set; }

        public string? Index { get; set; }

        public string? Scene { get; set; }

        /// <summary>
        /// IsTemp is nullable here, unlike the plain bool on Destination.
        /// </summary>
        public bool? IsTemp { get; set; }

        public string? Pin1 { get; set; }

        public string? Pin2 { get; set; }

        public string? Pin3 { get; set; }

        public string? Pin4 { get; set; }

        public string? Pin5 { get; set; }
    }
}
