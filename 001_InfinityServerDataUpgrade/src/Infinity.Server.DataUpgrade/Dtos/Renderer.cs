/*
 * Describes renderers, each holding destination IDs, an intercom ID, a Livewire channel and a
 * nested list of RendererCU entries.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    /// <summary>
    /// RendererCU is reached only through Renderer.CUList; Database holds no list of it directly.
    /// </summary>
    public class RendererCU : Model
    {
        public string? LastSceneAction { get; set; }

        public string? ID { get; set; }

        public string? Type { get; set; }

        public string? Mixed { get; set; }
    }

    public class Renderer : Model
    {
        public string? Name { get; set; }

        public string? ID { get; set; }

        public List<string>? Destinations { get; set; }

        public string? IsSAP { get; set; }

        public string? LivewireChannel { get; set; }

        public string? IntercomID { get; set; }

        public List<RendererCU>? CUList { get; set; }
    }
}
