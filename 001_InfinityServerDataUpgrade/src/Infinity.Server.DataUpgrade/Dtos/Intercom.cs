/*
 * Describes one intercom device: identity, network address, firmware and render settings, attached
 * expansion IDs and scene links, mostly as strings with a few nullable flags and integers.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class Intercom : Model
    {
        public string? LastSceneAction { get; set; }

        public string? IsFirmwareCompatible { get; set; }

        public bool? HasHadGPIOFixed { get; set; }

        public bool? HasBeenFullyLoaded { get; set; }

        public bool? Is36Key { get; set; }

        public string? Password { get; set; }

        public string? ProgramSource { get; set; }

        public string? ProgramSourceLastSceneAction { get; set; }

        public string? Identify { get; set; }

        public string? Firmware { get; set; }

        public string? Brightness { get; set; }

        /// <summary>
        /// Computed from Type with no setter, so it cannot be filled from input; it is true only
        /// when Type is exactly "2" and false otherwise, including when Type is null, so despite
        /// the nullable type it is never null.
        /// </summary>
        public bool? IsBeltpack => Type == "2";

        public bool? IsFourKeyBeltPack { get; set; }

        public bool? IsReplyKeyEnabled { get; set; }

        public int? BaseRenderBudget { get; set; }
        public string? DoNotRender { get; set; }

        public string? NumberOfKeys { get; set; }

        public int? RenderBudget { get; set; }

        public string? IsOnline { get; set; }

        public List<string>? Expansions { get; set; }

        public string? ID { get; set; }

        public string? Name { get; set; }

        public string? Type { get; set; }

        public string? Scene { get; set; }

        public string? ActiveScene { get; set; }

        public string? IPAddress { get; set; }

        public bool? IsFirmwareUpdating { get; set; }
    }
}
