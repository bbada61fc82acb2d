#pragma warning disable CS0162, CS0219, CS0414, CS1591, SYSLIB1223

namespace Infinity.Shared.Dtos
{
    public partial class DataSourceGen : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private void SapSourceListSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Infinity.Shared.Dtos.SapSourceList? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
    
            for (int i = 0; i < value.Count; i++)
            {
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], this.SapSource);
            }

            writer.WriteEndArray();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Scene> Scene
        {
            get => _Scene ?? (_Scene = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Scene>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.Scene)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Scene> Create_Scene(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.Scene>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Scene> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Infinity.Shared.Dtos.Scene> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.Scene(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ScenePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = null
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Infinity.Shared.Dtos.Scene>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ScenePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).IsManual,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).IsManual = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsManual",
                JsonPropertyName = null
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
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

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<object>()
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

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Name,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.DataObjectBase)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

            return properties;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.SceneList> SceneList
        {
            get => _SceneList ?? (_SceneList = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.SceneList>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.SceneList)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.SceneList> Create_SceneList(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.SceneList>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.SceneList> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::Infinity.Shared.Dtos.SceneList> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.SceneList(),
                    SerializeHandler = SceneListSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::Infinity.Shared.Dtos.SceneList, global::Infinity.Shared.Dtos.Scene>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void SceneListSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Infinity.Shared.Dtos.SceneList? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
    
            for (int i = 0; i < value.Count; i++)
            {
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], this.Scene);
            }

            writer.WriteEndArray();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Source> Source
        {
            get => _Source ?? (_Source = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Source>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.Source)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Source> Create_Source(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.Source>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Source> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Infinity.Shared.Dtos.Source> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.Source(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => SourcePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = null
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Infinity.Shared.Dtos.Source>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0162, CS0219, CS0414, CS1591, SYSLIB1223
