namespace Infinity.Server.Services
{
    /// <summary>
    /// Which credentials <see cref="PanelSecurityService"/> looks up.
    /// </summary>
    public enum PanelSecurityDeviceType
    {
        Panel,
        ExpansionPanel,
        Node,
        WebLink,
        Unknown
    }

    /// <summary>
    /// Which web port <see cref="PanelNetworkingService"/> looks up.
    /// </summary>
    public enum PanelNetworkingDeviceType
    {
        Panel,
        ExpansionPanel
    }

    /// <summary>
    /// Which LWRP password <see cref="LwrpSecurityService"/> looks up.
    /// </summary>
    public enum LwrpSecurityDeviceType
    {
        Panel,
        ExpansionPanel,
        Node,
        Unknown
    }
}
