#pragma warning disable CS0618 // Type or member is obsolete
namespace Infinity.Shared.Dtos
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    public partial class DataSourceGen : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static JsonPropertyInfo[] PartyLinePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[16];
            var info0 = new JsonPropertyInfoValues<global::Infinity.Shared.Dtos.CommandStrings>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CommandString",
                JsonPropertyName = null
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.PartyLine)obj).LastSceneAction!,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.PartyLine)obj).LastSceneAction = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LastSceneAction",
                JsonPropertyName = null
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.PartyLine)obj).SceneId!,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.PartyLine)obj).SceneId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SceneId",
                JsonPropertyName = null
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            var info3 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.PartyLine)obj).GetVolume,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.PartyLine)obj).GetVolume = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "GetVolume",
                JsonPropertyName = null
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new JsonPropertyInfoValues<global::Infinity.Shared.Dtos.RoleTL?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.PartyLine)obj).T,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.PartyLine)obj).T = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "T",
                JsonPropertyName = null
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            var info5 = new JsonPropertyInfoValues<global::Infinity.Shared.Dtos.RoleTL?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.PartyLine)obj).L,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.PartyLine)obj).L = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "L",
                JsonPropertyName = null
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            var info6 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.PartyLine)obj).BackgroundColour!,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.PartyLine)obj).BackgroundColour = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BackgroundColour",
                JsonPropertyName = null
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
            var info7 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.PartyLine)obj).ForegroundColour!,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.PartyLine)obj).ForegroundColour = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ForegroundColour",
                JsonPropertyName = null
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);
            var info8 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<string>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.PartyLine)obj).VirtualPorts!,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.PartyLine)obj).VirtualPorts = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "VirtualPorts",
                JsonPropertyName = null
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);
            var info9 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<string>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.PartyLine)obj).Intercoms!,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.PartyLine)obj).Intercoms = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Intercoms",
                JsonPropertyName = null
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);
            var info10 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<string>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.PartyLine)obj).Sources!,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.PartyLine)obj).Sources = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Sources",
                JsonPropertyName = null
            };
            properties[10] = JsonMetadataServices.CreatePropertyInfo(options, info10);
            var info11 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<string>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.PartyLine),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.PartyLine)obj).Destinations!,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.PartyLine)obj).Destinations = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Destinations",
                JsonPropertyName = null
            };
            properties[11] = JsonMetadataServices.CreatePropertyInfo(options, info11);
            var info12 = new JsonPropertyInfoValues<bool>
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
            properties[12] = JsonMetadataServices.CreatePropertyInfo(options, info12);
            var info13 = new JsonPropertyInfoValues<string>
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
            properties[13] = JsonMetadataServices.CreatePropertyInfo(options, info13);
            var info14 = new JsonPropertyInfoValues<object?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Meta",
                JsonPropertyName = null
            };
            properties[14] = JsonMetadataServices.CreatePropertyInfo(options, info14);
            var info15 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Name!,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };
            properties[15] = JsonMetadataServices.CreatePropertyInfo(options, info15);
            return properties;
        }
        public JsonTypeInfo<global::Infinity.Shared.Dtos.PartyLineList> PartyLineList
        {
            get => _PartyLineList ??= (JsonTypeInfo<global::Infinity.Shared.Dtos.PartyLineList>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.PartyLineList));
        }

        private JsonTypeInfo<global::Infinity.Shared.Dtos.PartyLineList> Create_PartyLineList(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.PartyLineList>(options, out JsonTypeInfo<global::Infinity.Shared.Dtos.PartyLineList> jsonTypeInfo))
            {
                var objectInfo = new JsonCollectionInfoValues<global::Infinity.Shared.Dtos.PartyLineList>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.PartyLineList(),
                    SerializeHandler = PartyLineListSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::Infinity.Shared.Dtos.PartyLineList, global::Infinity.Shared.Dtos.PartyLine>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void PartyLineListSerializeHandler(Utf8JsonWriter writer, global::Infinity.Shared.Dtos.PartyLineList? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                JsonSerializer.Serialize(writer, value[i], this.PartyLine);
            }

            writer.WriteEndArray();
        }

        public JsonTypeInfo<global::Infinity.Shared.Dtos.Renderer> Renderer
        {
            get => _Renderer ??= (JsonTypeInfo<global::Infinity.Shared.Dtos.Renderer>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.Renderer));
        }

        private JsonTypeInfo<global::Infinity.Shared.Dtos.Renderer> Create_Renderer(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.Renderer>(options, out JsonTypeInfo<global::Infinity.Shared.Dtos.Renderer> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Infinity.Shared.Dtos.Renderer>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.Renderer(),
                    PropertyMetadataInitializer = _ => RendererPropInit(options),
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Infinity.Shared.Dtos.Renderer>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
