using Infinity.Shared.Dtos;

namespace Infinity.Shared.Enums;

/// <summary>
/// Names the client uses for the <see cref="ITyped.Type"/> values of devices.
/// </summary>
public static class DeviceType
{
	public const int Beltpack = IntercomTypes.Beltpack;
	public const int ExpansionPanel = IntercomTypes.ExpansionPanel;
	public const int Sprout = IntercomTypes.DesktopPanel;
	public const int VirtualPanel = IntercomTypes.VirtualPanel;
	public const int VirtualIntercom = IntercomTypes.CommentaryPanel;
}

public static class ExpansionPanelType
{
	public const int Expander = IntercomTypes.ExpansionPanel;
	public const int Remote = IntercomTypes.ExpansionPanel;
}
