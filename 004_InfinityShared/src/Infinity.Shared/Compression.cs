/*
 * Turns any object into raw-deflated UTF-8 JSON bytes and back again, with no zlib or gzip header,
 * so only Decompress or another raw deflate reader can read the output.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace Infinity.Shared
{
    public class Compression
    {
        public static byte[] Compress(object data)
        {
            var json = JsonSerializer.Serialize(data, (JsonSerializerOptions?)null);
            var jsonStream = new MemoryStream(Encoding.UTF8.GetBytes(json));

            using (var compressedStream = new MemoryStream())
            {
                using (var deflateStream = new DeflateStream(compressedStream, CompressionLevel.SmallestSize))
                {
                    jsonStream.CopyTo(deflateStream);
                    // Closing the deflate stream flushes its last compressed block; reading
                    // compressedStream before this would give truncated data.
                    deflateStream.Close();
                    return compressedStream.ToArray();
                }
            }
        }


        public static T? Decompress<T>(byte[] bytes)
        {
            using MemoryStream ms = new MemoryStream();
            using Stream ms1 = new MemoryStream(bytes);
            using (Stream ds = new DeflateStream(ms1, CompressionMode.Decompress)) ds.CopyTo(ms);

            // The decompressed stream must be rewound before the JSON reader starts at its
            // beginning.
            ms.Position = 0;
            return JsonSerializer.Deserialize<T>(ms);
        }
    }
}
