/*
 * Describes one firmware record: the device type it targets, its file name and its version number,
 * all as strings.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class Firmware : Model
    {
        public string? LastSceneAction { get; set; }

        public string? ID { get; set; }

        public string? DeviceType { get; set; }

        public string? FileName { get; set; }

        public string? VersionNumber { get; set; }
    }
}
