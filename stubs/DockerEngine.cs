// placeholder
namespace Infinity.Stubs;
public static class DockerEngine { public static Task RunAsync(Options o, CancellationToken s) => Task.CompletedTask; }
