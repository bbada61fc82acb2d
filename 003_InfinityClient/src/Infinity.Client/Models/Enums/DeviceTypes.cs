using Infinity.Shared.Dtos;

namespace Infinity.Client.Models.Enums
{
    /// <summary>
    /// Device families by the <see cref="IntercomTypes"/> value their intercom reports as its Type.
    /// </summary>
    public enum DeviceTypes
    {
        Commander = IntercomTypes.Panel,
        Bodypack = IntercomTypes.Beltpack,
        Wallstation = IntercomTypes.DesktopPanel,
        RIOCores = IntercomTypes.ServerOrLink,
        TabletStation = IntercomTypes.VirtualPanel,
        PortableStation = IntercomTypes.CommentaryPanel
    }
}
