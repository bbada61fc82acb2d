/*
 * Holds a selected Docker image id and CPU value in static properties, shared process-wide.
 */
namespace Infinity.Client.Components.Devices;

public static class ContainerSelectionState
{
    public static string? SelectedDockerImageId { get; set; }
    public static int? SelectedCPU { get; set; }
}
