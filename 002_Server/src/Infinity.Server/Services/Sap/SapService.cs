namespace Infinity.Server.Services.Sap
{
    /// <summary>
    /// SAP announcements. Registered as a singleton; nothing calls a member of it yet.
    /// </summary>
    public class SapService
    {
    }
}
