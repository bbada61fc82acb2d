/*
 * Describes one GPI trigger by address, port, pin, state and command; even IsEnabled is a string,
 * not a bool.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class GPITrigger : Model
    {
        public string? ID { get; set; }

        public string? IPAddress { get; set; }

        public string? Port { get; set; }

        public string? PIN { get; set; }

        public string? State { get; set; }

        public string? Command { get; set; }

        public string? IsEnabled { get; set; }
    }
}
