using System.Net;

namespace Infinity.Server.Services.LivewireAdvertisement;

/// <summary>
/// Event arguments for when a message is received from the multicast listener.
/// </summary>
public class MessageReceivedEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MessageReceivedEventArgs"/> class.
    /// </summary>
    /// <param name="remoteEndPoint">Endpoint of the sender.</param>
    /// <param name="message">Message data.</param>
    public MessageReceivedEventArgs(IPEndPoint remoteEndPoint, byte[] message)
    {
        // Both values are stored as given, without copying, so later changes to the caller's array
        // show through Message.
        this.RemoteEndPoint = remoteEndPoint;
        this.Message = message;
    }

    /// <summary>
    /// Gets the endpoint from which the message was received.
    /// </summary>
    public IPEndPoint RemoteEndPoint { get; }

    /// <summary>
    /// Gets the message that was received.
    /// </summary>
    public byte[] Message { get; }
}
