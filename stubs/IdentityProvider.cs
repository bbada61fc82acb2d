// placeholder
namespace Infinity.Stubs;
public static class IdentityProvider { public static Task RunAsync(Options o, CancellationToken s) => Task.CompletedTask; }
