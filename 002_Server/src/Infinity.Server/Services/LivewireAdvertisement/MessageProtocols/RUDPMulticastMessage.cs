/*
 * Splits a datagram into a fixed 16-byte header of single-byte fields and big-endian integers,
 * then copies every byte after the header into Payload. The instance Deserialize produces a new
 * object through its out parameter and returns count unchanged, and the static overload passes the
 * array length as that count.
 */
using System;
using System.Net;

namespace Infinity.Server.Services.LivewireAdvertisement.MessageProtocols
{
    public class RUDPMulticastMessage
    {
        public IPAddress SourceAddress { get; set; } = null;
        public Byte Layer { get; set; } = 0;
        public Byte MessageType { get; set; } = 0;
        public Byte PayloadID { get; set; } = 0;
        public Byte Version { get; set; } = 0;
        public UInt32 MessageTID { get; set; } = 0;
        public UInt16 ResultPort { get; set; } = 0;
        public UInt16 LockID { get; set; } = 0;
        public UInt32 LockTID { get; set; } = 0;

        public byte[] Payload { get; set; } = null;

        public int Deserialize(byte[] data, int count, out object message)
        {
            var msg = new RUDPMulticastMessage();
            try
            {
                msg.Layer = data[0];
                msg.MessageType = data[1];
                msg.PayloadID = data[2];
                msg.Version = data[3];
                // Bytes 4 to 7 are reversed so that BitConverter reads the big-endian value
                // correctly on a little-endian host.
                msg.MessageTID = BitConverter.ToUInt32(new byte[] { data[7], data[6], data[5], data[4] }, 0);
                msg.ResultPort = BitConverter.ToUInt16(new byte[] { data[9], data[8] }, 0);
                msg.LockID = BitConverter.ToUInt16(new byte[] { data[11], data[10] }, 0);
                msg.LockTID = BitConverter.ToUInt32(new byte[] { data[15], data[14], data[13], data[12] }, 0);

                // A datagram shorter than 16 bytes throws inside the try, and the empty catch then
                // returns a partly filled message whose Payload is still null.
                msg.Payload = new byte[data.Length - 16];
                Buffer.BlockCopy(data, 16, msg.Payload, 0, data.Length - 16);
            }
            catch { }
                message = msg;
            return count;
        }

        public static RUDPMulticastMessage Deserialize(byte[] data)
        {
            var message = new RUDPMulticastMessage();
            _ = message.Deserialize(data, data.Length, out object m);
            return (RUDPMulticastMessage)m;
        }
    }
}
