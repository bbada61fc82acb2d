/*
 * Json.NET converter that stores an IPAddress as its plain string form; OldDataReader registers it
 * so addresses in the old database read back as IPAddress objects.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace Infinity.Server.DataUpgrade
{
    class IPAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPAddress);
        }

        public override void WriteJson(JsonWriter writer, Object? value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }

        public override Object? ReadJson(JsonReader reader, Type objectType, Object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            // A non-string token fails the cast, and text that isn't an address, such as
            // "not-an-ip", makes Parse throw.
            return IPAddress.Parse((string)reader.Value!);
        }
    }
}
