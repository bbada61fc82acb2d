#pragma warning disable

namespace Infinity.Shared.Dtos
{
    using global::System;
    using global::System.Buffers;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;

    public partial class DataSourceGen : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static JsonPropertyInfo[] GpoPortPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[16];

            var info0 = new JsonPropertyInfoValues<global::Infinity.Shared.Dtos.CommandStrings>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CommandString",
                JsonPropertyName = null
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new JsonPropertyInfoValues<string?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpoPort)obj).LastSceneAction,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.GpoPort)obj).LastSceneAction = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastSceneAction",
                JsonPropertyName = null
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<string?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpoPort)obj).Node,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.GpoPort)obj).Node = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Node",
                JsonPropertyName = null
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpoPort)obj).Index,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.GpoPort)obj).Index = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Index",
                JsonPropertyName = null
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new JsonPropertyInfoValues<string?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpoPort)obj).SceneId,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.GpoPort)obj).SceneId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "SceneId",
                JsonPropertyName = null
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpoPort)obj).IsTemp,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.GpoPort)obj).IsTemp = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsTemp",
                JsonPropertyName = null
            };

            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            var info6 = new JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpoPort)obj).IsIntercom,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.GpoPort)obj).IsIntercom = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsIntercom",
                JsonPropertyName = null
            };

            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);

            var info7 = new JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpoPinStates>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpoPort)obj).Pin1,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.GpoPort)obj).Pin1 = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Pin1",
                JsonPropertyName = null
            };

            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);

            var info8 = new JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpoPinStates>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpoPort)obj).Pin2,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.GpoPort)obj).Pin2 = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Pin2",
                JsonPropertyName = null
            };

            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);

            var info9 = new JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpoPinStates>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpoPort)obj).Pin3,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.GpoPort)obj).Pin3 = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Pin3",
                JsonPropertyName = null
            };

            properties[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);

            var info10 = new JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpoPinStates>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpoPort)obj).Pin4,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.GpoPort)obj).Pin4 = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Pin4",
                JsonPropertyName = null
            };

            properties[10] = JsonMetadataServices.CreatePropertyInfo(options, info10);

            var info11 = new JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpoPinStates>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpoPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpoPort)obj).Pin5,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.GpoPort)obj).Pin5 = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Pin5",
                JsonPropertyName = null
            };

            properties[11] = JsonMetadataServices.CreatePropertyInfo(options, info11);

            var info12 = new JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).IsManual,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).IsManual = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsManual",
                JsonPropertyName = null
            };

            properties[12] = JsonMetadataServices.CreatePropertyInfo(options, info12);

            var info13 = new JsonPropertyInfoValues<string?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Id,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Id = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = null
            };

            properties[13] = JsonMetadataServices.CreatePropertyInfo(options, info13);

            var info14 = new JsonPropertyInfoValues<object?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Meta",
                JsonPropertyName = null
            };

            properties[14] = JsonMetadataServices.CreatePropertyInfo(options, info14);

            var info15 = new JsonPropertyInfoValues<string?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Name,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = null
            };

            properties[15] = JsonMetadataServices.CreatePropertyInfo(options, info15);
            return properties;
        }

        public JsonTypeInfo<global::Infinity.Shared.Dtos.GpoPortList> GpoPortList
        {
            get => _GpoPortList ??= (JsonTypeInfo<global::Infinity.Shared.Dtos.GpoPortList>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.GpoPortList));
        }

        private JsonTypeInfo<global::Infinity.Shared.Dtos.GpoPortList> Create_GpoPortList(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.GpoPortList>(options, out JsonTypeInfo<global::Infinity.Shared.Dtos.GpoPortList> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<global::Infinity.Shared.Dtos.GpoPortList>()
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.GpoPortList(),
                    SerializeHandler = GpoPortListSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::Infinity.Shared.Dtos.GpoPortList, global::Infinity.Shared.Dtos.GpoPort>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void GpoPortListSerializeHandler(Utf8JsonWriter writer, global::Infinity.Shared.Dtos.GpoPortList value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                JsonSerializer.Serialize(writer, value[i], this.GpoPort);
            }

            writer.WriteEndArray();
        }

        public JsonTypeInfo<global::Infinity.Shared.Dtos.Group> Group
        {
            get => _Group ??= (JsonTypeInfo<global::Infinity.Shared.Dtos.Group>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.Group));
        }

        private JsonTypeInfo<global::Infinity.Shared.Dtos.Group> Create_Group(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.Group>(options, out JsonTypeInfo<global::Infinity.Shared.Dtos.Group> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Infinity.Shared.Dtos.Group>()
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.Group(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => GroupPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = null
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Infinity.Shared.Dtos.Group>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
