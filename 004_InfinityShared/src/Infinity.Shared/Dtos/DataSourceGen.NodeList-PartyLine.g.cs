#nullable disable annotations

namespace Infinity.Shared.Dtos
{
    public partial class DataSourceGen : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] NodePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[20];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.CommandStrings>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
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
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).IpAddress,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).IpAddress = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IpAddress",
                JsonPropertyName = null
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).IsOnline,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).IsOnline = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsOnline",
                JsonPropertyName = null
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).LwrpUsername,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).LwrpUsername = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LwrpUsername",
                JsonPropertyName = null
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).LwrpPassword,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).LwrpPassword = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LwrpPassword",
                JsonPropertyName = null
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<uint?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).LivewireVersionNumber,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).LivewireVersionNumber = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LivewireVersionNumber",
                JsonPropertyName = null
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).LwrpPort,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).LwrpPort = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LwrpPort",
                JsonPropertyName = null
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).IsIpExcluded,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).IsIpExcluded = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsIpExcluded",
                JsonPropertyName = null
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).IsUnAuthorized,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).IsUnAuthorized = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsUnAuthorized",
                JsonPropertyName = null
            };

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);

            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).IsErrorState,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).IsErrorState = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsErrorState",
                JsonPropertyName = null
            };

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info9);

            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).Type,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).Type = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Type",
                JsonPropertyName = null
            };

            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info10);

            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).UseProxy,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).UseProxy = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UseProxy",
                JsonPropertyName = null
            };

            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info11);

            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).LastError,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).LastError = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LastError",
                JsonPropertyName = null
            };

            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info12);

            var info13 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).BackgroundColour,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).BackgroundColour = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BackgroundColour",
                JsonPropertyName = null
            };

            properties[13] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info13);

            var info14 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).ForegroundColour,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).ForegroundColour = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ForegroundColour",
                JsonPropertyName = null
            };

            properties[14] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info14);

            var info15 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTime?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Node),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.Node)obj).LastLivewireAdvert,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Node)obj).LastLivewireAdvert = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LastLivewireAdvert",
                JsonPropertyName = null
            };

            properties[15] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info15);

            var info16 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).IsManual,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).IsManual = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsManual",
                JsonPropertyName = null
            };

            properties[16] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info16);

            var info17 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Id,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null
            };

            properties[17] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info17);

            var info18 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<object>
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
                NumberHandling = null,
                PropertyName = "Meta",
                JsonPropertyName = null
            };

            properties[18] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info18);

            var info19 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Name,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };

            properties[19] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info19);
            return properties;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.NodeList> NodeList => _NodeList ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.NodeList>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.NodeList));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.NodeList> Create_NodeList(global::System.Text.Json.JsonSerializerOptions options)
        {

            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.NodeList>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.NodeList> jsonTypeInfo))
            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::Infinity.Shared.Dtos.NodeList>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.NodeList(),
                    SerializeHandler = NodeListSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::Infinity.Shared.Dtos.NodeList, global::Infinity.Shared.Dtos.Node>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void NodeListSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Infinity.Shared.Dtos.NodeList value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], this.Node);
            }

            writer.WriteEndArray();
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.PartyLine> PartyLine => _PartyLine ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.PartyLine>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.PartyLine));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.PartyLine> Create_PartyLine(global::System.Text.Json.JsonSerializerOptions options)
        {

            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.PartyLine>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.PartyLine> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Infinity.Shared.Dtos.PartyLine>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.PartyLine(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => PartyLinePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = null
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Infinity.Shared.Dtos.PartyLine>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
