namespace Infinity.Server.Services.InfinityApi
{
    public static class Extensions
    {
        public static List<byte[]> SplitByteArray(byte[] data, int chunkSize)
        {
            var chunks = new List<byte[]>();
            for (int offset = 0; offset < data.Length; offset += chunkSize)
            {
                chunks.Add(data[offset..Math.Min(offset + chunkSize, data.Length)]);
            }
            return chunks;
        }
    }
}
