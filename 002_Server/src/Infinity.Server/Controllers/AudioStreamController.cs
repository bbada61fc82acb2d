/*
 * Streams live audio for one channel over a long-lived HTTP response. A process-wide dictionary
 * allows one listener per channel. The receiver's AudioReceived events are written straight into
 * the response body. When the client disconnects, the channel is freed and the receiver stopped.
 */
using Infinity.Server.Services.Audio;
using Infinity.Server.Services.LivewireAdvertisement;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Concurrent;


namespace Infinity.Server.Controllers;

[Route("audio")]
[ApiController]
public class AudioStreamController : ControllerBase
{
    static readonly ConcurrentDictionary<int, LivewireAudioReceiver> receivers = [];

    [HttpGet("stream")]
    public async Task StreamAudio(int channel, [FromServices] ILivewireAdvertisementServiceConfigLoader configLoader, [FromServices] ILogger<LivewireAudioService> log)
    {
        HttpContext.Response.ContentType = "audio/wav";
        // Uses the first configured NIC that resolves to an address; if none does, the receiver
        // gets null.
        var nic = configLoader.LoadConfig().LivewireNICs?.Select(n => LivewireAudioService.ResolveIPAddress(n, log)).FirstOrDefault(ip => ip != null);
        var audioReceiver = new LivewireAudioReceiver(channel, nic?.ToString());
        if (!receivers.TryAdd(channel, audioReceiver))
        {
            await HttpContext.Response.WriteAsync("Channel is already being streamed.");
            return;
        }

        audioReceiver.AudioReceived += async (int ChannelNumber, byte[] Data) =>
        {
            await HttpContext.Response.Body.WriteAsync(Data);
            await HttpContext.Response.Body.FlushAsync();
        };

        audioReceiver.Start();

        HttpContext.RequestAborted.Register(() =>
        {
            receivers.TryRemove(channel, out _);
            audioReceiver.Stop();
        });

        // Holds the request open until the client aborts; the abort callback above does the
        // cleanup.
        await Task.Delay(Timeout.Infinite, HttpContext.RequestAborted);
    }
}
