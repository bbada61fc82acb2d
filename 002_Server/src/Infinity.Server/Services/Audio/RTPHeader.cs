using System;

namespace Infinity.Server.Services.Audio;

/// <summary>
/// Fields of the fixed 12-byte RTP header plus the optional CSRC list; multi-byte fields are read
/// big-endian.
/// </summary>
public class RTPHeader
{
    public byte Version;            // RTP version (2 bits)
    public bool Padding;            // Padding flag (1 bit)
    public bool Extension;          // Extension flag (1 bit)
    public byte CSRCCount;          // CSRC count (4 bits)
    public bool Marker;             // Marker flag (1 bit)
    public byte PayloadType;        // Payload type (7 bits)
    public ushort SequenceNumber;   // Sequence number (16 bits)
    public uint Timestamp;          // Timestamp (32 bits)
    public uint SSRC;               // Synchronization source identifier (32 bits)
    public uint[] CSRCs;            // Contributing source identifiers (optional)
    public byte[] Payload;          // Payload data (optional)

    // Method to parse RTP header data and payload from byte array
    public static RTPHeader Parse(byte[] data)
    {
        // Input shorter than the fixed header throws rather than returning null.
        if (data == null || data.Length < 12)
        {
            throw new ArgumentException("Invalid RTP header data.");
        }

        RTPHeader header = new RTPHeader
        {
            Version = (byte)((data[0] >> 6) & 0x03),            // Bits 0-1: RTP version
            Padding = (data[0] & 0x20) != 0,                   // Bit 2: Padding
            Extension = (data[0] & 0x10) != 0,                 // Bit 3: Extension
            CSRCCount = (byte)(data[0] & 0x0F),                // Bits 4-7: CSRC count
            Marker = (data[1] & 0x80) != 0,                    // Bit 0: Marker
            PayloadType = (byte)(data[1] & 0x7F),              // Bits 1-7: Payload type
            SequenceNumber = (ushort)((data[2] << 8) | data[3]),
            Timestamp = (uint)((data[4] << 24) | (data[5] << 16) | (data[6] << 8) | data[7]),
            SSRC = (uint)((data[8] << 24) | (data[9] << 16) | (data[10] << 8) | data[11])
        };

        // Parse optional CSRCs if present
        if (header.CSRCCount > 0)
        {
            header.CSRCs = new uint[header.CSRCCount];
            // Each CSRC takes 4 bytes, so a count of 3 needs at least 24 bytes.
            if (data.Length < (12 + (4 * header.CSRCCount)))
            {
                throw new ArgumentException("Invalid RTP header data, not enough bytes for CSRCs.");
            }
            for (int i = 0; i < header.CSRCCount; i++)
            {
                header.CSRCs[i] = (uint)((data[12 + (4 * i)] << 24) | (data[13 + (4 * i)] << 16) | (data[14 + (4 * i)] << 8) | data[15 + (4 * i)]);
            }
        }

        // Calculate the payload length based on the remaining bytes
        int payloadLength = 12 + (4 * header.CSRCCount);
        if (header.Extension && data.Length >= payloadLength + 4)
        {
            // An extension starts with a 4-byte header whose bytes 2-3 give its body length in
            // 32-bit words. A length of 2 skips 4 + 8 = 12 bytes.
            payloadLength += 4 + (4 * ((data[payloadLength + 2] << 8) | data[payloadLength + 3]));
        }
        int dataLength = data.Length - payloadLength;
        if (header.Padding)
        {
            // With padding set, the last byte counts the padding bytes to drop, itself included.
            dataLength -= data[data.Length - 1];
        }
        // Payload stays null when nothing remains, so callers must check it. A 300-byte packet
        // with no CSRCs, extension or padding yields a 288-byte payload.
        if (dataLength > 0)
        {
            header.Payload = new byte[dataLength];
            Buffer.BlockCopy(data, payloadLength, header.Payload, 0, dataLength);
        }

        return header;
    }
}
