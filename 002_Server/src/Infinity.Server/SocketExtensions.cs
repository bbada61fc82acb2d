/*
 * Sends a string as ASCII bytes over a socket, returning bytes sent, or -1 when not connected.
 */
using System.Net.Sockets;
using System.Text;

namespace Infinity.Server;

public static class SocketExtensions
{
    public static int Send(this Socket socket, string data)
    {
        var b = Encoding.ASCII.GetBytes(data);
        if (socket.Connected)
            return socket.Send(b);
        return -1;
    }
}
