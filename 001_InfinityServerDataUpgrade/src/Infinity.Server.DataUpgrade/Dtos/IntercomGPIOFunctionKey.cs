/*
 * Describes one GPIO function key on an intercom by pin, node and index, with an assignment ID and
 * a separate assignment type string.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class IntercomGPIOFunctionKey : Model
    {
        public string? LastSceneAction { get; set; }

        public string? ID { get; set; }

        public string? Pin { get; set; }

        public string? Intercom { get; set; }

        public string? Scene { get; set; }

        public string? NodeID { get; set; }

        public string? AssignmentID { get; set; }

        public string? AssignmentType { get; set; }

        public string? Index { get; set; }
    }
}
