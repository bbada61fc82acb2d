#nullable enable annotations
#nullable disable warnings

// Suppress warnings about [Obsolete] member usage in generated code.
#pragma warning disable CS0612, CS0618

namespace Infinity.Shared.Dtos
{
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Infinity.Shared.Dtos.Data))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "8.0.12.47513")]
    public partial class DataSourceGen : System.Text.Json.Serialization.JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>? _Boolean;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool?>? _NullableBoolean;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<float>? _Single;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<float?>? _NullableSingle;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.CommandStrings>? _CommandStrings;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.CustomColour>? _CustomColour;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.CustomColourList>? _CustomColourList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Data>? _Data;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Destination>? _Destination;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.DestinationList>? _DestinationList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.DockerServer>? _DockerServer;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.DockerServerList>? _DockerServerList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.ExpansionPanel>? _ExpansionPanel;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.ExpansionPanelList>? _ExpansionPanelList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Firmware>? _Firmware;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.FirmwareList>? _FirmwareList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpiFixedFunction>? _GpiFixedFunction;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpiFixedFunctionList>? _GpiFixedFunctionList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpiFunction>? _GpiFunction;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpiFunctionList>? _GpiFunctionList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpiPinStates>? _GpiPinStates;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpiPort>? _GpiPort;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpiPortList>? _GpiPortList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpoFixedFunction>? _GpoFixedFunction;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpoFixedFunctionList>? _GpoFixedFunctionList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpoFunction>? _GpoFunction;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpoFunctionList>? _GpoFunctionList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpoPinStates>? _GpoPinStates;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpoPort>? _GpoPort;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GpoPortList>? _GpoPortList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Group>? _Group;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.GroupList>? _GroupList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Ifb>? _Ifb;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.IfbList>? _IfbList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Intercom>? _Intercom;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.IntercomKeyList>? _IntercomKeyList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.IntercomList>? _IntercomList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Key>? _Key;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.KeyTypes>? _KeyTypes;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.ManualAdvert>? _ManualAdvert;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.ManualAdvertList>? _ManualAdvertList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Node>? _Node;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.NodeList>? _NodeList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.PartyLine>? _PartyLine;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.PartyLineList>? _PartyLineList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Renderer>? _Renderer;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.RendererCUTypes>? _RendererCUTypes;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.RendererDeviceTypes>? _RendererDeviceTypes;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.RendererList>? _RendererList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.RoleTL>? _RoleTL;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.RoleTL?>? _NullableRoleTL;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.SapSource>? _SapSource;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.SapSourceList>? _SapSourceList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Scene>? _Scene;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.SceneList>? _SceneList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Source>? _Source;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.SourceList>? _SourceList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.User>? _User;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.UserGroup>? _UserGroup;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.UserGroupList>? _UserGroupList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.UserList>? _UserList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.VirtualPort>? _VirtualPort;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.VirtualPortList>? _VirtualPortList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.WebLink>? _WebLink;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.WebLinkList>? _WebLinkList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Zone>? _Zone;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.ZoneList>? _ZoneList;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.ZoneMember>? _ZoneMember;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.Collections.Generic.Dictionary<global::Infinity.Shared.Dtos.RendererCUTypes, System.Collections.Generic.List<string>>>? _DictionaryRendererCUTypesListString;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string>>>? _DictionaryInt32ListString;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.Collections.Generic.List<global::Infinity.Shared.Dtos.ZoneMember>>? _ListZoneMember;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.Collections.Generic.List<string>>? _ListString;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.DateTime>? _DateTime;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.DateTime?>? _NullableDateTime;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.Version>? _Version;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>? _Int32;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?>? _NullableInt32;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>? _String;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<uint>? _UInt32;
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<uint?>? _NullableUInt32;

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Boolean
        {
            get => _Boolean ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Create_Boolean(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> jsonTypeInfo))
            {
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<bool>(options, System.Text.Json.Serialization.Metadata.JsonMetadataServices.BooleanConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool?> NullableBoolean
        {
            get => _NullableBoolean ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool?>)Options.GetTypeInfo(typeof(bool?));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool?> Create_NullableBoolean(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool?>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool?> jsonTypeInfo))
            {
                System.Text.Json.Serialization.JsonConverter<bool?> converter = System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<bool>(options);
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<bool?>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<float> Single
        {
            get => _Single ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<float>)Options.GetTypeInfo(typeof(float));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<float> Create_Single(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<float>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<float> jsonTypeInfo))
            {
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<float>(options, System.Text.Json.Serialization.Metadata.JsonMetadataServices.SingleConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<float?> NullableSingle
        {
            get => _NullableSingle ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<float?>)Options.GetTypeInfo(typeof(float?));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<float?> Create_NullableSingle(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<float?>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<float?> jsonTypeInfo))
            {
                System.Text.Json.Serialization.JsonConverter<float?> converter = System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<float>(options);
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<float?>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<CommandStrings> CommandStrings
        {
            get => _CommandStrings ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<CommandStrings>)Options.GetTypeInfo(typeof(CommandStrings));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<CommandStrings> Create_CommandStrings(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CommandStrings>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<CommandStrings> jsonTypeInfo))
            {
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<CommandStrings>(options, System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<CommandStrings>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.CustomColour> CustomColour
        {
            get => _CustomColour ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.CustomColour>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.CustomColour));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.CustomColour> Create_CustomColour(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.CustomColour>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.CustomColour> jsonTypeInfo))
            {
                var objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Infinity.Shared.Dtos.CustomColour>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.CustomColour(),
                    PropertyMetadataInitializer = _ => CustomColourPropInit(options),
                };
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Infinity.Shared.Dtos.CustomColour>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CustomColourPropInit(System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.CommandStrings>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.CustomColour),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.CustomColour)obj).CommandString,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CommandString",
                JsonPropertyName = null,
            };

            properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.CommandStrings>(options, info0);
            var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.CustomColour),
                Converter = null,
                Getter = static (obj) => ((global::Infinity.Shared.Dtos.CustomColour)obj).ColourValue,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.CustomColour)obj).ColourValue = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ColourValue",
                JsonPropertyName = null,
            };

            properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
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
                JsonPropertyName = null,
            };

            properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info2);
            var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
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
                JsonPropertyName = null,
            };

            properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            var info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<object>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.DataObjectBase),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Meta",
                JsonPropertyName = null,
            };

            properties[4] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<object>(options, info4);
            var info5 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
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
                JsonPropertyName = null,
            };

            properties[5] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
            return properties;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.CustomColourList> CustomColourList
        {
            get => _CustomColourList ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.CustomColourList>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.CustomColourList));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.CustomColourList> Create_CustomColourList(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.CustomColourList>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.CustomColourList> jsonTypeInfo))
            {
                var objectInfo = new System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::Infinity.Shared.Dtos.CustomColourList>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.CustomColourList(),
                    SerializeHandler = CustomColourListSerializeHandler
                };
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::Infinity.Shared.Dtos.CustomColourList, global::Infinity.Shared.Dtos.CustomColour>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void CustomColourListSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::Infinity.Shared.Dtos.CustomColourList? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                System.Text.Json.JsonSerializer.Serialize(writer, value[i], this.CustomColour);
            }

            writer.WriteEndArray();
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Data> Data
        {
            get => _Data ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Data>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.Data));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Data> Create_Data(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.Data>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Data> jsonTypeInfo))
            {
                var objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Infinity.Shared.Dtos.Data>
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.Data(),
                    PropertyMetadataInitializer = _ => DataPropInit(options),
                    SerializeHandler = DataSerializeHandler,
                };
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Infinity.Shared.Dtos.Data>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0612, CS0618
