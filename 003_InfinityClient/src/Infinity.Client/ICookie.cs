/*
 * Declares asynchronous setting and getting of string values by key, with an optional day count
 * and a default string.
 */
using Microsoft.JSInterop;

namespace Infinity.Client;

public interface ICookie {
    Task SetValue(string key, string value, int? days = null);
    Task<string> GetValue(string key, string def = "");
}
