/*
 * Describes one GPO port on a node by ID, index and scene link, with a nullable IsTemp flag.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class GPOPort : Model
    {
        public string? LastSceneAction { get; set; }

        public string? ID { get; set; }

        public string? NodeID { get; set; }

        public string? Index { get; set; }

        public string? Scene { get; set; }

        public bool? IsTemp { get; set; }
    }
}
