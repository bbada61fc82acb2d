/*
 * Describes one SAP source by name, multicast address, source address and SDP text, all as
 * strings.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class SAPSource : Model
    {
        public string? LastSceneAction { get; set; }

        public string? ID { get; set; }

        public string? Name { get; set; }

        public string? MulticastAddress { get; set; }

        public string? SourceAddress { get; set; }

        public string? SDP { get; set; }
    }
}
