/*
 * Describes one GPO function key on an intercom, with the same fields as the GPI function key
 * class: node, index, pin, name, function and assignment ID.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class IntercomGPOFunctionKey : Model
    {
        public string? LastSceneAction { get; set; }

        public string? ID { get; set; }

        public string? Intercom { get; set; }

        public string? NodeID { get; set; }

        public string? Scene { get; set; }

        public string? Index { get; set; }

        public string? Name { get; set; }

        public string? Function { get; set; }

        public string? AssignmentID { get; set; }

        public string? Pin { get; set; }
    }
}
