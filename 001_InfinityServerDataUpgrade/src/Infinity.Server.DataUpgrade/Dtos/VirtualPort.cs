/*
 * Describes one virtual port whose source and destination may arrive either as single strings or
 * as lists; VirtualPortConverter prefers the single value and falls back to the first list entry.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class VirtualPort : Model
    {
        public string? LastSceneAction { get; set; }

        public string? Renderer { get; set; }

        public string? T { get; set; }

        public string? L { get; set; }

        public string? ID { get; set; }

        public string? Name { get; set; }

        public string? BackgroundColour { get; set; }

        public string? ForegroundColour { get; set; }

        public List<string>? Intercoms { get; set; }

        public List<string>? Sources { get; set; }

        public string? Source { get; set; }

        public string? Destination { get; set; }

        public List<string>? Destinations { get; set; }

        public string? Scene { get; set; }
    }
}
