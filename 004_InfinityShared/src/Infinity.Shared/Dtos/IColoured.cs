/*
 * Contract for string background and foreground colours, plus shared enums for key kinds, renderer
 * targets, GPI/GPO pin states, talk/listen roles and device status.
 */
namespace Infinity.Shared.Dtos;
public interface IColoured
{
    string BackgroundColour { get; set; }
    string ForegroundColour { get; set; }
}

public enum KeyTypes
{
    Unknown,
    Intercom,
    Source,
    Group,
    Ifb,
    PartyLine,
    VirtualPort,
    OnAir,
    Talk,
    Listen,
    TalkListen,
    Force,
    Tally,
    Direct,
    Talkback,
    TalkForward,
    Program,
    HelperFgColour
}

public enum RendererDeviceTypes
{
    Intercom,
    ExpansionPanel
}

public enum RendererCUTypes
{
    None,
    Group,
    PartyLine,
    VirtualPort,
    Ifb,
    Destination,
    All
}


public enum GpiPinStates
{
    Unknown = 0,
    Low = 1,
    High = 2,
}

public enum GpoPinStates
{
    Unknown = 0,
    Low = 1,
    High = 2,
}

public enum RoleTL
{

    Disabled = 0,
    Manual = 1,
    Auto = 2,
    Force = 3,
    /// <summary>
    /// Latch and the members after it take implicit values counting on from Force = 3, so Latch is
    /// 4 and ListenWhileTalk is 10.
    /// </summary>
    Latch,
    LatchOneWay,
    Toggle,
    Talk,
    Listen,
    Enabled,
    ListenWhileTalk
}

public enum DeviceStatus
{
    /// <summary>
    /// Online is value 0, so an unset DeviceStatus reads as Online.
    /// </summary>
    Online,
    Offline,
    InvalidFirmware,
    InvalidCredentials
}
