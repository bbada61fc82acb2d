/*
 * Describes one expansion panel record; online state, firmware compatibility and key count are
 * kept as strings, while both render budgets are nullable integers, so callers must parse or
 * null-check each field according to its type.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class ExpansionPanel : Model
    {
        public string? IsFirmwareCompatible { get; set; }

        public string? LastSceneAction { get; set; }

        public int? BaseRenderBudget { get; set; }

        public int? RenderBudget { get; set; }

        public string? IsOnline { get; set; }

        public string? ID { get; set; }

        public string? Name { get; set; }

        public string? IPAddress { get; set; }

        public string? Type { get; set; }

        public string? Scene { get; set; }

        public string? Intercom { get; set; }

        public string? NumberOfKeys { get; set; }
    }
}
