/*
 * Keeps a process-wide map of ApiD objects keyed by their Main.ID. RecordApi adds or replaces an
 * entry only when that ID is non-empty, and AnythingChanged reports whether any stored entry has
 * Changed set to true.
 */
using Infinity.Shared.Helpers;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Infinity.Server.Services.IntercomApi
{
    public static class ApiCache
    {
        private static ConcurrentDictionary<String, ApiD> deviceApis = new ConcurrentDictionary<string, ApiD>();

        public static ConcurrentDictionary<String, ApiD> DeviceApis { get => deviceApis; set => deviceApis = value; }

        public static Boolean AnythingChanged()
        {
            return (from x in DeviceApis.Values.ToArray() where x.Changed == true select x).Any();
        }

        public static void RecordApi(ApiD intercomApi)
        {
            var id = intercomApi.Main.ID;

            if (!string.IsNullOrEmpty(id))
            {
                DeviceApis?.AddOrUpdate(id, intercomApi);
            }
        }
    }
}
