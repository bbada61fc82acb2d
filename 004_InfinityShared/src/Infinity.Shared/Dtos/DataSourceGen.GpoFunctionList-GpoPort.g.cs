using System;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Infinity.Shared.Dtos
{
    public partial class DataSourceGen : JsonSerializerContext
    {
        public JsonTypeInfo<GpoFunctionList> GpoFunctionList
        {
            get => _GpoFunctionList ?? (_GpoFunctionList = (JsonTypeInfo<GpoFunctionList>)Options.GetTypeInfo(typeof(GpoFunctionList)));
        }

        private JsonTypeInfo<GpoFunctionList> Create_GpoFunctionList(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<GpoFunctionList>(options, out JsonTypeInfo<GpoFunctionList> jsonTypeInfo))
            {
                JsonCollectionInfoValues<GpoFunctionList> values = new JsonCollectionInfoValues<GpoFunctionList>
                {
                    ObjectCreator = () => new GpoFunctionList(),
                    SerializeHandler = GpoFunctionListSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<GpoFunctionList, GpoFunction>(options, values);
                jsonTypeInfo.NumberHandling = default(JsonNumberHandling?);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void GpoFunctionListSerializeHandler(Utf8JsonWriter writer, GpoFunctionList value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartArray();
                for (int i = 0; i < value.Count; i++)
                {
                    JsonSerializer.Serialize(writer, value[i], this.GpoFunction);
                }
                writer.WriteEndArray();
            }
        }
        public JsonTypeInfo<GpoPinStates> GpoPinStates
        {
            get => _GpoPinStates ?? (_GpoPinStates = (JsonTypeInfo<GpoPinStates>)Options.GetTypeInfo(typeof(GpoPinStates)));
        }

        private JsonTypeInfo<GpoPinStates> Create_GpoPinStates(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<GpoPinStates>(options, out JsonTypeInfo<GpoPinStates> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<GpoPinStates>(options, JsonMetadataServices.GetEnumConverter<GpoPinStates>(options));
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public JsonTypeInfo<GpoPort> GpoPort
        {
            get => _GpoPort ?? (_GpoPort = (JsonTypeInfo<GpoPort>)Options.GetTypeInfo(typeof(GpoPort)));
        }

        private JsonTypeInfo<GpoPort> Create_GpoPort(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<GpoPort>(options, out JsonTypeInfo<GpoPort> jsonTypeInfo))
            {
                JsonObjectInfoValues<GpoPort> values = new JsonObjectInfoValues<GpoPort>
                {
                    ObjectCreator = () => new GpoPort(),
                    PropertyMetadataInitializer = _ => GpoPortPropInit(options),
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<GpoPort>(options, values);
                jsonTypeInfo.NumberHandling = default(JsonNumberHandling?);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] GpoFunctionPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[20];
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).LastSceneAction,
                Setter = static (obj, value) => ((GpoFunction)obj).LastSceneAction = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastSceneAction",
                JsonPropertyName = null
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).Index,
                Setter = static (obj, value) => ((GpoFunction)obj).Index = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Index",
                JsonPropertyName = null
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).Trigger,
                Setter = static (obj, value) => ((GpoFunction)obj).Trigger = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Trigger",
                JsonPropertyName = null
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).Out,
                Setter = static (obj, value) => ((GpoFunction)obj).Out = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Out",
                JsonPropertyName = null
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).Mode,
                Setter = static (obj, value) => ((GpoFunction)obj).Mode = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Mode",
                JsonPropertyName = null
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            var info5 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).OutInactiveValue,
                Setter = static (obj, value) => ((GpoFunction)obj).OutInactiveValue = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "OutInactiveValue",
                JsonPropertyName = null
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<int?>(options, info5);
            var info6 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).OutActiveValue,
                Setter = static (obj, value) => ((GpoFunction)obj).OutActiveValue = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "OutActiveValue",
                JsonPropertyName = null
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo<int?>(options, info6);
            var info7 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).IntercomId,
                Setter = static (obj, value) => ((GpoFunction)obj).IntercomId = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IntercomId",
                JsonPropertyName = null
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo<string>(options, info7);
            var info8 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).SceneId,
                Setter = static (obj, value) => ((GpoFunction)obj).SceneId = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "SceneId",
                JsonPropertyName = null
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo<string>(options, info8);
            var info9 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).IsIntercom,
                Setter = static (obj, value) => ((GpoFunction)obj).IsIntercom = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsIntercom",
                JsonPropertyName = null
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info9);
            var info10 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).Node,
                Setter = static (obj, value) => ((GpoFunction)obj).Node = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Node",
                JsonPropertyName = null
            };
            properties[10] = JsonMetadataServices.CreatePropertyInfo<string>(options, info10);
            var info11 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).Pin,
                Setter = static (obj, value) => ((GpoFunction)obj).Pin = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Pin",
                JsonPropertyName = null
            };
            properties[11] = JsonMetadataServices.CreatePropertyInfo<int?>(options, info11);
            var info12 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).Port,
                Setter = static (obj, value) => ((GpoFunction)obj).Port = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Port",
                JsonPropertyName = null
            };
            properties[12] = JsonMetadataServices.CreatePropertyInfo<int?>(options, info12);
            var info13 = new JsonPropertyInfoValues<bool?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).IsAssignedToTalk,
                Setter = static (obj, value) => ((GpoFunction)obj).IsAssignedToTalk = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsAssignedToTalk",
                JsonPropertyName = null
            };
            properties[13] = JsonMetadataServices.CreatePropertyInfo<bool?>(options, info13);
            var info14 = new JsonPropertyInfoValues<bool?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = static (obj) => ((GpoFunction)obj).IsAssignedtoListen,
                Setter = static (obj, value) => ((GpoFunction)obj).IsAssignedtoListen = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsAssignedtoListen",
                JsonPropertyName = null
            };
            properties[14] = JsonMetadataServices.CreatePropertyInfo<bool?>(options, info14);
            var info15 = new JsonPropertyInfoValues<CommandStrings>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(GpoFunction),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CommandString",
                JsonPropertyName = null
            };
            properties[15] = JsonMetadataServices.CreatePropertyInfo<CommandStrings>(options, info15);
            var info16 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((DataObjectBase)obj).IsManual,
                Setter = static (obj, value) => ((DataObjectBase)obj).IsManual = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsManual",
                JsonPropertyName = null
            };
            properties[16] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info16);
            var info17 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((DataObjectBase)obj).Id,
                Setter = static (obj, value) => ((DataObjectBase)obj).Id = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = null
            };
            properties[17] = JsonMetadataServices.CreatePropertyInfo<string>(options, info17);
            var info18 = new JsonPropertyInfoValues<object>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Meta",
                JsonPropertyName = null
            };
            properties[18] = JsonMetadataServices.CreatePropertyInfo<object>(options, info18);
            var info19 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((DataObjectBase)obj).Name,
                Setter = static (obj, value) => ((DataObjectBase)obj).Name = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = null
            };
            properties[19] = JsonMetadataServices.CreatePropertyInfo<string>(options, info19);
            return properties;
        }
    }
}
