// Plain stand-ins for hosts that can't be had here (a Livewire device, a Docker Engine, an identity provider).
// One verb per host; see README.md "Stand-ins" for the command lines.
using System.Runtime.InteropServices;
using Infinity.Stubs;

if (args.Length == 0 || args[0] is not ("panel" or "node" or "docker" or "idp"))
{
	Console.Error.WriteLine("usage: Infinity.Stubs panel|node|docker|idp [--option value]...");
	return 2;
}

var options = Options.Parse(args.Skip(1));
using var stop = new CancellationTokenSource();
using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, signal => { signal.Cancel = true; stop.Cancel(); });
using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, signal => { signal.Cancel = true; stop.Cancel(); });

switch (args[0])
{
	case "panel":
	case "node":
		await Device.RunAsync(args[0] == "panel", options, stop.Token);
		break;
	case "docker":
		await DockerEngine.RunAsync(options, stop.Token);
		break;
	case "idp":
		await IdentityProvider.RunAsync(options, stop.Token);
		break;
}

return 0;
