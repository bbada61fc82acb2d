/*
 * Describes one party line with name, colours, scene link, and lists of intercom, source and
 * destination IDs; its fields match Group apart from Group's T and L.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class Party : Model
    {
        public string? LastSceneAction { get; set; }

        public string? ID { get; set; }

        public string? Name { get; set; }

        public string? BackgroundColour { get; set; }

        public string? ForegroundColour { get; set; }

        public List<string>? Intercoms { get; set; }

        public List<string>? Sources { get; set; }

        public List<string>? Destinations { get; set; }

        public string? Scene { get; set; }
    }
}
