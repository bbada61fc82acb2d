#pragma warning disable CS8618

namespace Infinity.Shared.Dtos
{
    /// <summary>
    /// Source generation context for System.Text.Json types.
    /// </summary>
    public partial class DataSourceGen : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] GpiPortPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[16];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.CommandStrings>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CommandString",
                JsonPropertyName = null
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpiPort)obj).LastSceneAction,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.GpiPort)obj).LastSceneAction = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastSceneAction",
                JsonPropertyName = null
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpiPort)obj).Node,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.GpiPort)obj).Node = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Node",
                JsonPropertyName = null
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpiPort)obj).Index,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.GpiPort)obj).Index = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Index",
                JsonPropertyName = null
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpiPort)obj).SceneId,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.GpiPort)obj).SceneId = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "SceneId",
                JsonPropertyName = null
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpiPort)obj).IsTemp,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.GpiPort)obj).IsTemp = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsTemp",
                JsonPropertyName = null
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpiPort)obj).IsIntercom,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.GpiPort)obj).IsIntercom = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsIntercom",
                JsonPropertyName = null
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpiPinStates>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpiPort)obj).Pin1,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.GpiPort)obj).Pin1 = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Pin1",
                JsonPropertyName = null
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpiPinStates>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpiPort)obj).Pin2,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.GpiPort)obj).Pin2 = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Pin2",
                JsonPropertyName = null
            };

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);

            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpiPinStates>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpiPort)obj).Pin3,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.GpiPort)obj).Pin3 = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Pin3",
                JsonPropertyName = null
            };

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info9);

            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpiPinStates>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpiPort)obj).Pin4,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.GpiPort)obj).Pin4 = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Pin4",
                JsonPropertyName = null
            };

            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info10);

            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpiPinStates>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.GpiPort),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.GpiPort)obj).Pin5,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.GpiPort)obj).Pin5 = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Pin5",
                JsonPropertyName = null
            };

            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info11);

            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).IsManual,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).IsManual = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsManual",
                JsonPropertyName = null
            };

            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info12);

            var info13 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Id,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Id = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = null
            };

            properties[13] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info13);

            var info14 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<object>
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

            properties[14] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info14);

            var info15 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Name,
                Setter = static (obj,  value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Name = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = null
            };

            properties[15] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info15);

            return properties;
        }

        /// <summary>
        /// The JsonTypeInfo for Infinity.Shared.Dtos.GpiPortList.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpiPortList> GpiPortList
        {
            get => _GpiPortList ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpiPortList>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.GpiPortList));
        }

        /// <summary>
        /// The JsonTypeInfo for Infinity.Shared.Dtos.GpoFixedFunction.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpoFixedFunction> GpoFixedFunction
        {
            get => _GpoFixedFunction ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpoFixedFunction>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.GpoFixedFunction));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpiPortList> Create_GpiPortList(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.GpiPortList>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpiPortList> jsonTypeInfo))
            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::Infinity.Shared.Dtos.GpiPortList>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.GpiPortList(),
                    SerializeHandler = GpiPortListSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::Infinity.Shared.Dtos.GpiPortList, global::Infinity.Shared.Dtos.GpiPort>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void GpiPortListSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Infinity.Shared.Dtos.GpiPortList? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], GpiPort);
            }
            writer.WriteEndArray();
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpoFixedFunction> Create_GpoFixedFunction(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.GpoFixedFunction>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpoFixedFunction> jsonTypeInfo))
            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Infinity.Shared.Dtos.GpoFixedFunction>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.GpoFixedFunction(),
                    PropertyMetadataInitializer = _ => GpoFixedFunctionPropInit(options),
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Infinity.Shared.Dtos.GpoFixedFunction>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS8618
