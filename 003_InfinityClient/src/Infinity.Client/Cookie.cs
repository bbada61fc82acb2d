using Microsoft.JSInterop;

namespace Infinity.Client;

/// <summary>
/// Reads and writes the browser's document.cookie.
/// </summary>
public class Cookie(IJSRuntime js) : ICookie
{
    public async Task SetValue(string key, string value, int? days = null)
    {
        var expires = days != null ? $"; expires={DateTime.UtcNow.AddDays(days.Value):R}" : "";
        await js.InvokeVoidAsync("eval", $"document.cookie = \"{key}={value}{expires}; path=/\"");
    }

    public async Task<string> GetValue(string key, string def = "")
    {
        var cookies = await js.InvokeAsync<string>("eval", "document.cookie");
        foreach (var cookie in cookies.Split(';'))
        {
            var pair = cookie.Split('=', 2);
            if (pair.Length == 2 && pair[0].Trim() == key)
            {
                return pair[1];
            }
        }
        return def;
    }
}
