/*
 * Describes one destination record with its identifiers, scene link, enable flag and stream
 * settings, and holds full Renderer objects rather than ID strings.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class Destination : Model
    {
        public string? LastSceneAction { get; set; }

        public bool IsTemp { get; set; }

        public string? RenderingIntercom { get; set; }

        public string? ID { get; set; }

        public string? NodeID { get; set; }

        public string? Node { get; set; }

        public string? Channel { get; set; }

        public string? Name { get; set; }

        public string? Scene { get; set; }

        /// <summary>
        /// IsEnabled is nullable, so an absent value stays distinct from false, while IsTemp is a
        /// plain bool that defaults to false.
        /// </summary>
        public bool? IsEnabled { get; set; }

        public string? Index { get; set; }
        public List<Renderer>? Renderers { get; set; }

        public string? IPAddress { get; set; }
        public string? SAPEnable { get; set; }
        public string? SDP { get; set; }
    }
}
