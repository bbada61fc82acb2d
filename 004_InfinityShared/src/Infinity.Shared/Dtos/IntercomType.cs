namespace Infinity.Shared.Dtos;

/// <summary>
/// The panel models and families the code names, each mapped onto the <see cref="IntercomTypes"/> value it is stored as in
/// <see cref="Intercom.Type"/>.
/// </summary>
public static class IntercomType
{
	public const int BP5 = IntercomTypes.Panel;
	public const int INCOM_1_1 = IntercomTypes.Panel;
	public const int Basestation = IntercomTypes.Panel;
	public const int MicroPlus = IntercomTypes.Beltpack;
	public const int BELTPACK_HIBOX = IntercomTypes.Beltpack;
	public const int Beltstation = IntercomTypes.Beltpack;
	public const int Expansion = IntercomTypes.ExpansionPanel;
	public const int INCOM_PHYSICAL_EXPANSION = IntercomTypes.ExpansionPanel;
	public const int INCOM_HIBOX = IntercomTypes.DesktopPanel;
	public const int FZeusBasestation = IntercomTypes.DesktopPanel;
	public const int IHold = IntercomTypes.ServerOrLink;
	public const int Vip = IntercomTypes.VirtualPanel;
	public const int TouchX = IntercomTypes.VirtualPanel;
	public const int VirtualAudio = IntercomTypes.VirtualPanel;
	public const int FSII_DockerHost = IntercomTypes.VirtualPanel;
	public const int RADIOCOM_IP100 = IntercomTypes.VirtualPanel;
	public const int Vcp = IntercomTypes.CommentaryPanel;
	public const int KeyPad = IntercomTypes.CommentaryPanel;
	public const int VirtualVideo = IntercomTypes.CommentaryPanel;
	public const int FSII_DockerClient = IntercomTypes.CommentaryPanel;
	public const int RADIOCOM_IP100_DUAL_CHANNEL = IntercomTypes.CommentaryPanel;
}
