/*
 * Json.NET converter that writes an IPEndPoint as an object with Address and Port members and
 * rebuilds the endpoint on read. The Address member goes back through the serializer, so the
 * IPAddress converter that OldDataReader registers beside this one turns it into and out of text.
 */
namespace Infinity.Server.DataUpgrade
{
    using System;
    using System.Net;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    class IPEndPointConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPEndPoint);
        }

        public override void WriteJson(JsonWriter writer, Object? value, JsonSerializer serializer)
        {
            if(value is IPEndPoint endPoint)
            {
                var jo = new JObject();
                jo.Add("Address", JToken.FromObject(endPoint.Address, serializer));
                jo.Add("Port", endPoint.Port);
                jo.WriteTo(writer);
            }
        }

        public override Object? ReadJson(JsonReader reader, Type objectType, Object? existingValue, JsonSerializer serializer)
        {
            var jo = JObject.Load(reader);
            var address = jo["Address"]?.ToObject<IPAddress>(serializer);
            var port = (Int32?)jo["Port"];

            if(address is not null)
            {
                // A missing Port becomes 0, so an object holding only an Address reads as that
                // address with port 0; a missing Address yields null whatever the port.
                return new IPEndPoint(address, port ?? default);
            }

            return null;
        }
    }
}
