// Plain stand-in for a Livewire device (intercom panel, expansion panel or node), a host that can't be had here:
// starts its LWRP server, for panel models its HTTP API, and when asked its advertisements and a test tone.
using System.Net;

namespace Infinity.Stubs;

public static class Device
{
	public static async Task RunAsync(bool isPanel, Options options, CancellationToken stop)
	{
		var state = new DeviceState(isPanel, options);
		int lwrpPort = options.Get("lwrp", 93);
		var tasks = new List<Task> { new LwrpServer(state).RunAsync(IPAddress.Parse(state.Address), lwrpPort, stop) };

		if (isPanel)
		{
			tasks.Add(PanelApi.RunAsync(state, options.Get("user", "user"), stop));
		}

		if (options.Has("advertise"))
		{
			tasks.Add(Livewire.AdvertiseAsync(state, lwrpPort, stop));
		}

		if (options.Has("tone"))
		{
			tasks.Add(Livewire.SendToneAsync(state, options.Get("tone", 1), stop));
		}

		await Task.WhenAll(tasks);
	}
}
