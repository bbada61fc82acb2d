using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    public partial class DataSourceGen : System.Text.Json.Serialization.JsonSerializerContext
    {
        private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] RendererPropInit(System.Text.Json.JsonSerializerOptions options)
        {
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[10];

            var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<CommandStrings>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Renderer),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CommandString",
                JsonPropertyName = null
            };

            properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<CommandStrings>(options, info0);

            var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<System.Collections.Generic.List<string>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Renderer),
                Converter = null,
                Getter = static (obj) => ((Renderer)obj).Destinations,
                Setter = static (obj, value) => ((Renderer)obj).Destinations = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Destinations",
                JsonPropertyName = null
            };

            properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<System.Collections.Generic.List<string>>(options, info1);

            var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<System.Collections.Generic.Dictionary<RendererCUTypes, System.Collections.Generic.List<string>>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Renderer),
                Converter = null,
                Getter = static (obj) => ((Renderer)obj).CuList,
                Setter = static (obj, value) => ((Renderer)obj).CuList = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CuList",
                JsonPropertyName = null
            };

            properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<System.Collections.Generic.Dictionary<RendererCUTypes, System.Collections.Generic.List<string>>>(options, info2);

            var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Renderer),
                Converter = null,
                Getter = static (obj) => ((Renderer)obj).SapEnabled,
                Setter = static (obj, value) => ((Renderer)obj).SapEnabled = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SapEnabled",
                JsonPropertyName = null
            };

            properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info3);

            var info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Renderer),
                Converter = null,
                Getter = static (obj) => ((Renderer)obj).DeviceId,
                Setter = static (obj, value) => ((Renderer)obj).DeviceId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DeviceId",
                JsonPropertyName = null
            };

            properties[4] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);

            var info5 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<RendererDeviceTypes>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Renderer),
                Converter = null,
                Getter = static (obj) => ((Renderer)obj).DeviceType,
                Setter = static (obj, value) => ((Renderer)obj).DeviceType = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DeviceType",
                JsonPropertyName = null
            };

            properties[5] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<RendererDeviceTypes>(options, info5);

            var info6 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((DataObjectBase)obj).IsManual,
                Setter = static (obj, value) => ((DataObjectBase)obj).IsManual = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsManual",
                JsonPropertyName = null
            };

            properties[6] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info6);

            var info7 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((DataObjectBase)obj).Id,
                Setter = static (obj, value) => ((DataObjectBase)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null
            };

            properties[7] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info7);

            var info8 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<object>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Meta",
                JsonPropertyName = null
            };

            properties[8] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<object>(options, info8);

            var info9 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((DataObjectBase)obj).Name,
                Setter = static (obj, value) => ((DataObjectBase)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };

            properties[9] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info9);

            return properties;
        }
        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<RendererCUTypes> RendererCUTypes
        {
            get => _RendererCUTypes ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<RendererCUTypes>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.RendererCUTypes));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<RendererCUTypes> Create_RendererCUTypes(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.RendererCUTypes>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.RendererCUTypes> jsonTypeInfo))
            {
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Infinity.Shared.Dtos.RendererCUTypes>(options, System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::Infinity.Shared.Dtos.RendererCUTypes>(options));
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<RendererDeviceTypes> RendererDeviceTypes
        {
            get => _RendererDeviceTypes ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<RendererDeviceTypes>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.RendererDeviceTypes));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<RendererDeviceTypes> Create_RendererDeviceTypes(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.RendererDeviceTypes>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.RendererDeviceTypes> jsonTypeInfo))
            {
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Infinity.Shared.Dtos.RendererDeviceTypes>(options, System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::Infinity.Shared.Dtos.RendererDeviceTypes>(options));
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<RendererList> RendererList
        {
            get => _RendererList ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<RendererList>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.RendererList));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<RendererList> Create_RendererList(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.RendererList>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.RendererList> jsonTypeInfo))
            {
                var collectionInfo = new System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::Infinity.Shared.Dtos.RendererList>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.RendererList(),
                    SerializeHandler = RendererListSerializeHandler
                };
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::Infinity.Shared.Dtos.RendererList, global::Infinity.Shared.Dtos.Renderer>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void RendererListSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::Infinity.Shared.Dtos.RendererList value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], Renderer);
            }
            writer.WriteEndArray();
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<RoleTL> RoleTL
        {
            get => _RoleTL ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<RoleTL>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.RoleTL));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<RoleTL> Create_RoleTL(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.RoleTL>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.RoleTL> jsonTypeInfo))
            {
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Infinity.Shared.Dtos.RoleTL>(options, System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::Infinity.Shared.Dtos.RoleTL>(options));
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<RoleTL>> NullableRoleTL
        {
            get => _NullableRoleTL ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<RoleTL>>)Options.GetTypeInfo(typeof(global::System.Nullable<global::Infinity.Shared.Dtos.RoleTL>));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<RoleTL>> Create_NullableRoleTL(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<global::Infinity.Shared.Dtos.RoleTL>>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::Infinity.Shared.Dtos.RoleTL>> jsonTypeInfo))
            {
                System.Text.Json.Serialization.JsonConverter converter = System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::Infinity.Shared.Dtos.RoleTL>(options);
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Nullable<global::Infinity.Shared.Dtos.RoleTL>>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SapSourcePropInit(System.Text.Json.JsonSerializerOptions options)
        {
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[9];

            var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<CommandStrings>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SapSource),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CommandString",
                JsonPropertyName = null
            };

            properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<CommandStrings>(options, info0);

            var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SapSource),
                Converter = null,
                Getter = static (obj) => ((SapSource)obj).MulticastAddress,
                Setter = static (obj, value) => ((SapSource)obj).MulticastAddress = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MulticastAddress",
                JsonPropertyName = null
            };

            properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SapSource),
                Converter = null,
                Getter = static (obj) => ((SapSource)obj).Channel,
                Setter = static (obj, value) => ((SapSource)obj).Channel = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Channel",
                JsonPropertyName = null
            };

            properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info2);

            var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SapSource),
                Converter = null,
                Getter = static (obj) => ((SapSource)obj).SDP,
                Setter = static (obj, value) => ((SapSource)obj).SDP = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SDP",
                JsonPropertyName = null
            };

            properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            var info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SapSource),
                Converter = null,
                Getter = static (obj) => ((SapSource)obj).SourceAddress,
                Setter = static (obj, value) => ((SapSource)obj).SourceAddress = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SourceAddress",
                JsonPropertyName = null
            };

            properties[4] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);

            var info5 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((DataObjectBase)obj).IsManual,
                Setter = static (obj, value) => ((DataObjectBase)obj).IsManual = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsManual",
                JsonPropertyName = null
            };

            properties[5] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info5);

            var info6 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((DataObjectBase)obj).Id,
                Setter = static (obj, value) => ((DataObjectBase)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null
            };

            properties[6] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);

            var info7 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<object>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Meta",
                JsonPropertyName = null
            };

            properties[7] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<object>(options, info7);

            var info8 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static (obj) => ((DataObjectBase)obj).Name,
                Setter = static (obj, value) => ((DataObjectBase)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };

            properties[8] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info8);

            return properties;
        }
        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<SapSource> SapSource
        {
            get => _SapSource ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<SapSource>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.SapSource));
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<SapSourceList> SapSourceList
        {
            get => _SapSourceList ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<SapSourceList>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.SapSourceList));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<SapSource> Create_SapSource(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.SapSource>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.SapSource> jsonTypeInfo))
            {
                var objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Infinity.Shared.Dtos.SapSource>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.SapSource(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = (_) => SapSourcePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = null
                };
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Infinity.Shared.Dtos.SapSource>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<SapSourceList> Create_SapSourceList(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.SapSourceList>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.SapSourceList> jsonTypeInfo))
            {
                var collectionInfo = new System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::Infinity.Shared.Dtos.SapSourceList>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.SapSourceList(),
                    SerializeHandler = SapSourceListSerializeHandler
                };
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::Infinity.Shared.Dtos.SapSourceList, global::Infinity.Shared.Dtos.SapSource>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
