#pragma warning disable CS8019

namespace Infinity.Shared.Dtos
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "8.0.12.47513")]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Infinity.Shared.Dtos.Data))]
    public partial class DataSourceGen : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private void DataSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Infinity.Shared.Dtos.Data? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteBoolean(PropName_UseBackupRenderers, value.UseBackupRenderers);
            writer.WriteBoolean(PropName_EnableRendererAdverts, value.EnableRendererAdverts);
            writer.WriteBoolean(PropName_ShowExcludedDevices, value.ShowExcludedDevices);
            writer.WriteBoolean(PropName_IsConfigRequired, value.IsConfigRequired);
            writer.WriteBoolean(PropName_UseBeltpacksAsRenderers, value.UseBeltpacksAsRenderers);
            writer.WriteBoolean(PropName_IsIngestComplete, value.IsIngestComplete);
            writer.WriteBoolean(PropName_IsMigrating, value.IsMigrating);
            writer.WriteBoolean(PropName_IsInitialDataComplete, value.IsInitialDataComplete);
            writer.WriteString(PropName_SiteId, value.SiteId);
            writer.WriteString(PropName_DashboardIp, value.DashboardIp);
            writer.WritePropertyName(PropName_Intercoms);
            IntercomListSerializeHandler(writer, value.Intercoms);
            writer.WritePropertyName(PropName_SapSources);
            SapSourceListSerializeHandler(writer, value.SapSources);
            writer.WritePropertyName(PropName_Sources);
            SourceListSerializeHandler(writer, value.Sources);
            writer.WritePropertyName(PropName_Destinations);
            DestinationListSerializeHandler(writer, value.Destinations);
            writer.WritePropertyName(PropName_Nodes);
            NodeListSerializeHandler(writer, value.Nodes);
            writer.WritePropertyName(PropName_ExpansionPanels);
            ExpansionPanelListSerializeHandler(writer, value.ExpansionPanels);
            writer.WritePropertyName(PropName_Groups);
            GroupListSerializeHandler(writer, value.Groups);
            writer.WritePropertyName(PropName_Renderers);
            RendererListSerializeHandler(writer, value.Renderers);
            writer.WritePropertyName(PropName_Ifbs);
            IfbListSerializeHandler(writer, value.Ifbs);
            writer.WritePropertyName(PropName_VirtualPorts);
            VirtualPortListSerializeHandler(writer, value.VirtualPorts);
            writer.WritePropertyName(PropName_PartyLines);
            PartyLineListSerializeHandler(writer, value.PartyLines);
            writer.WritePropertyName(PropName_Keys);
            IntercomKeyListSerializeHandler(writer, value.Keys);
            writer.WritePropertyName(PropName_GpiFunctions);
            GpiFunctionListSerializeHandler(writer, value.GpiFunctions);
            writer.WritePropertyName(PropName_GpoFunctions);
            GpoFunctionListSerializeHandler(writer, value.GpoFunctions);
            writer.WritePropertyName(PropName_GpiPorts);
            GpiPortListSerializeHandler(writer, value.GpiPorts);
            writer.WritePropertyName(PropName_GpoPorts);
            GpoPortListSerializeHandler(writer, value.GpoPorts);
            writer.WritePropertyName(PropName_GpiFixedFunctions);
            GpiFixedFunctionListSerializeHandler(writer, value.GpiFixedFunctions);
            writer.WritePropertyName(PropName_GpoFixedFunctions);
            GpoFixedFunctionListSerializeHandler(writer, value.GpoFixedFunctions);
            writer.WritePropertyName(PropName_Zones);
            ZoneListSerializeHandler(writer, value.Zones);
            writer.WritePropertyName(PropName_Scenes);
            SceneListSerializeHandler(writer, value.Scenes);
            writer.WritePropertyName(PropName_Firmwares);
            FirmwareListSerializeHandler(writer, value.Firmwares);
            writer.WritePropertyName(PropName_Users);
            UserListSerializeHandler(writer, value.Users);
            writer.WritePropertyName(PropName_UserGroups);
            UserGroupListSerializeHandler(writer, value.UserGroups);
            writer.WritePropertyName(PropName_MinimumFirmwareVersion);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.MinimumFirmwareVersion, this.Version);
            writer.WritePropertyName(PropName_ManualAdverts);
            ManualAdvertListSerializeHandler(writer, value.ManualAdverts);
            writer.WritePropertyName(PropName_WebLinks);
            WebLinkListSerializeHandler(writer, value.WebLinks);
            writer.WritePropertyName(PropName_DockerServers);
            DockerServerListSerializeHandler(writer, value.DockerServers);
            writer.WritePropertyName(PropName_CustomColours);
            CustomColourListSerializeHandler(writer, value.CustomColours);
            writer.WriteString(PropName_ManagePrefix, value.ManagePrefix);
            writer.WritePropertyName(PropName_MinRendererChannelNumber);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.MinRendererChannelNumber, this.NullableInt32);
            writer.WritePropertyName(PropName_MaxRendererChannelNumber);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.MaxRendererChannelNumber, this.NullableInt32);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines how to serialize a <see cref="global::Infinity.Shared.Dtos.Destination"/> instance.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Destination> Destination
        {
            get => _Destination ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Destination>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.Destination));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Destination> Create_Destination(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.Destination>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.Destination> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Infinity.Shared.Dtos.Destination> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.Destination(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => DestinationPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = null
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Infinity.Shared.Dtos.Destination>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] DestinationPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[19];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.CommandStrings>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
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
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.CommandStrings>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).LastSceneAction,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).LastSceneAction = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LastSceneAction",
                JsonPropertyName = null
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).SapEnabled,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).SapEnabled = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SapEnabled",
                JsonPropertyName = null
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).SceneId,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).SceneId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SceneId",
                JsonPropertyName = null
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).Node,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).Node = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Node",
                JsonPropertyName = null
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).MulticastAddress,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).MulticastAddress = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MulticastAddress",
                JsonPropertyName = null
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info5);

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).SourceAddress,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).SourceAddress = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SourceAddress",
                JsonPropertyName = null
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info6);

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).Enabled,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).Enabled = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Enabled",
                JsonPropertyName = null
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info7);

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).BitRate,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).BitRate = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BitRate",
                JsonPropertyName = null
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info8);

            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).Channel,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).Channel = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Channel",
                JsonPropertyName = null
            };
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info9);

            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).Index,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).Index = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Index",
                JsonPropertyName = null
            };
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info10);

            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).Name,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };
            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info11);

            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).IsTemp,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).IsTemp = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsTemp",
                JsonPropertyName = null
            };
            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info12);

            var info13 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).IsIntercom,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).IsIntercom = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsIntercom",
                JsonPropertyName = null
            };
            properties[13] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info13);

            var info14 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Destination),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Destination)obj).SDP,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Destination)obj).SDP = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SDP",
                JsonPropertyName = null
            };
            properties[14] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info14);

            var info15 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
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
                NumberHandling = null,
                PropertyName = "IsManual",
                JsonPropertyName = null
            };
            properties[15] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info15);

            var info16 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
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
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null
            };
            properties[16] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info16);

            var info17 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<object?>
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
            properties[17] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<object?>(options, info17);

            var info18 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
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
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };
            properties[18] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info18);

            return properties;
        }

        /// <summary>
        /// Defines how to serialize a <see cref="global::Infinity.Shared.Dtos.DestinationList"/> instance.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.DestinationList> DestinationList
        {
            get => _DestinationList ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.DestinationList>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.DestinationList));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.DestinationList> Create_DestinationList(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.DestinationList>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.DestinationList> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::Infinity.Shared.Dtos.DestinationList> collectionInfo = new()
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.DestinationList(),
                    SerializeHandler = DestinationListSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::Infinity.Shared.Dtos.DestinationList, global::Infinity.Shared.Dtos.Destination>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void DestinationListSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Infinity.Shared.Dtos.DestinationList? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], Destination);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines how to serialize a <see cref="global::Infinity.Shared.Dtos.DockerServer"/> instance.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.DockerServer> DockerServer
        {
            get => _DockerServer ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.DockerServer>)Options.GetTypeInfo(typeof(global::Infinity.Shared.Dtos.DockerServer));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.DockerServer> Create_DockerServer(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Infinity.Shared.Dtos.DockerServer>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Infinity.Shared.Dtos.DockerServer> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Infinity.Shared.Dtos.DockerServer> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Infinity.Shared.Dtos.DockerServer(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => DockerServerPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = null
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Infinity.Shared.Dtos.DockerServer>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
