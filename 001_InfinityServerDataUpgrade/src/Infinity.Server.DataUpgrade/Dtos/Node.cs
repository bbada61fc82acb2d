/*
 * Describes one network node: product details, password, version as both a string and a list of
 * parts, a numeric Livewire version, connection state and scene link.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class Node : Model
    {
        public string? Product { get; set; }

        public string? ProductModel { get; set; }

        public string? LastSceneAction { get; set; }

        public bool? IDFound { get; set; }

        public string? Password { get; set; }

        public string? Version { get; set; }

        public uint? LivewireVersionNumber { get; set; }
        public bool? IsIntercom { get; set; }

        /// <summary>
        /// LastConnectionAttempt is the only DateTime field among these DTOs, and it is nullable,
        /// so a record without one stays null.
        /// </summary>
        public DateTime? LastConnectionAttempt { get; set; }

        public List<string>? VersionParts { get; set; }
        public bool? IsConnecting { get; set; }

        public string? ID { get; set; }

        public string? Name { get; set; }

        public string? IPAddress { get; set; }

        public string? IsOnline { get; set; }

        public string? Scene { get; set; }

        public bool? IsTemp { get; set; }
    }
}
