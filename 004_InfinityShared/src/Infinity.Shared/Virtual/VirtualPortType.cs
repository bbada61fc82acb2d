namespace Infinity.Shared.Virtual;

/// <summary>
/// Values of <see cref="Dtos.VirtualPort.Type"/>.
/// </summary>
public static class VirtualPortType
{
    public const int Device = 0;
}
