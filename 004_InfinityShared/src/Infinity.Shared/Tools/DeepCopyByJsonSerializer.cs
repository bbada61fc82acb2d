/*
 * Deep-copies a value through a JSON round trip with default options, so only members the
 * serializer handles are carried over.
 */
using System.Text.Json;

namespace Infinity.Shared.Tools;

public static class DeepCopyByJsonSerializer
{
    public static T? DeepCopyByJson<T>(this T original)
    {
        var json = JsonSerializer.Serialize(original);
        return JsonSerializer.Deserialize<T>(json);
    }
}
