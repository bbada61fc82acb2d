/*
 * Enumerates eight tab identifiers, System through Logout, valued 0 to 7 by declaration order.
 */
namespace Infinity.Client.Services;

public enum ApplicationTabs
{
    System,
    Zones,
    Scenes,
    Admin,
    Settings,
    Comms,
    Data,
    Logout
}
