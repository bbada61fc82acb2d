namespace Infinity.Shared;
public enum CommandStrings
{
    Unknown,
    Intercom,
    ExpansionPanel,
    Node,
    Source,
    Destination,
    GpiPort,
    GpoPort,
    GpiFunction,
    GpoFunction,
    Scene,
    Zone,
    System,
    Lwrp,
    Group,
    Ingest,
    Renderer,
    Ifb,
    PartyLine,
    DockerService,
    VirtualPort,
    Key,
    GpiFixedFunction,
    GpoFixedFunction,
    SapSource,
    Firmware,
    UserGroup,
    User,
    Security,
    Configuration,
    ManualAdvert,
    WebLink,
    Docker,
    CustomColour,
    DataService,
    LowDataAudio
}

public enum CommandOperators
{
    Empty = 0x0000,
    Add = 0x0001,
    Remove = 0x0002,
    Adopt = 0x0003,
    Release = 0x0004,
    Query = 0x0005,
    Copy = 0x0006,
    Update = 0x0007,
    AddUpdate = 0x0008
}

public enum PanelTypes
{
    Unknown,
    Panel,
    Beltpack,
    Expansion,
    Desktop,
    Unused,
    VirtualPanel,
    Commentary
}
