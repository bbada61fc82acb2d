namespace Infinity.Shared.Dtos
{
    public partial class DataSourceGen : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] DataPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[42];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).UseBackupRenderers,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).UseBackupRenderers = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UseBackupRenderers",
                JsonPropertyName = null
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).EnableRendererAdverts,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).EnableRendererAdverts = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "EnableRendererAdverts",
                JsonPropertyName = null
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).ShowExcludedDevices,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).ShowExcludedDevices = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShowExcludedDevices",
                JsonPropertyName = null
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).IsConfigRequired,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).IsConfigRequired = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsConfigRequired",
                JsonPropertyName = null
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).UseBeltpacksAsRenderers,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).UseBeltpacksAsRenderers = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UseBeltpacksAsRenderers",
                JsonPropertyName = null
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).IsIngestComplete,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).IsIngestComplete = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsIngestComplete",
                JsonPropertyName = null
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info5);

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).IsMigrating,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).IsMigrating = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsMigrating",
                JsonPropertyName = null
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info6);

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).IsInitialDataComplete,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).IsInitialDataComplete = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsInitialDataComplete",
                JsonPropertyName = null
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info7);

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).SiteId,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).SiteId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SiteId",
                JsonPropertyName = null
            };

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info8);

            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).DashboardIp,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).DashboardIp = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DashboardIp",
                JsonPropertyName = null
            };

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info9);

            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.IntercomList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Intercoms,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Intercoms = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Intercoms",
                JsonPropertyName = null
            };

            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.IntercomList>(options, info10);

            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.SapSourceList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).SapSources,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).SapSources = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SapSources",
                JsonPropertyName = null
            };

            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.SapSourceList>(options, info11);

            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.SourceList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Sources,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Sources = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Sources",
                JsonPropertyName = null
            };

            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.SourceList>(options, info12);

            var info13 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.DestinationList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Destinations,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Destinations = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Destinations",
                JsonPropertyName = null
            };

            properties[13] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.DestinationList>(options, info13);

            var info14 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.NodeList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Nodes,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Nodes = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Nodes",
                JsonPropertyName = null
            };

            properties[14] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.NodeList>(options, info14);

            var info15 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.ExpansionPanelList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).ExpansionPanels,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).ExpansionPanels = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ExpansionPanels",
                JsonPropertyName = null
            };

            properties[15] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.ExpansionPanelList>(options, info15);

            var info16 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GroupList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Groups,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Groups = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Groups",
                JsonPropertyName = null
            };

            properties[16] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.GroupList>(options, info16);

            var info17 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.RendererList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Renderers,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Renderers = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Renderers",
                JsonPropertyName = null
            };

            properties[17] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.RendererList>(options, info17);

            var info18 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.IfbList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Ifbs,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Ifbs = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Ifbs",
                JsonPropertyName = null
            };

            properties[18] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.IfbList>(options, info18);

            var info19 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.VirtualPortList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).VirtualPorts,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).VirtualPorts = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "VirtualPorts",
                JsonPropertyName = null
            };

            properties[19] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.VirtualPortList>(options, info19);

            var info20 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.PartyLineList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).PartyLines,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).PartyLines = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PartyLines",
                JsonPropertyName = null
            };

            properties[20] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.PartyLineList>(options, info20);

            var info21 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.IntercomKeyList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Keys,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Keys = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Keys",
                JsonPropertyName = null
            };

            properties[21] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.IntercomKeyList>(options, info21);

            var info22 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpiFunctionList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).GpiFunctions,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).GpiFunctions = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "GpiFunctions",
                JsonPropertyName = null
            };

            properties[22] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.GpiFunctionList>(options, info22);

            var info23 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpoFunctionList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).GpoFunctions,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).GpoFunctions = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "GpoFunctions",
                JsonPropertyName = null
            };

            properties[23] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.GpoFunctionList>(options, info23);

            var info24 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpiPortList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).GpiPorts,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).GpiPorts = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "GpiPorts",
                JsonPropertyName = null
            };

            properties[24] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.GpiPortList>(options, info24);

            var info25 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpoPortList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).GpoPorts,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).GpoPorts = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "GpoPorts",
                JsonPropertyName = null
            };

            properties[25] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.GpoPortList>(options, info25);

            var info26 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpiFixedFunctionList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).GpiFixedFunctions,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).GpiFixedFunctions = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "GpiFixedFunctions",
                JsonPropertyName = null
            };

            properties[26] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.GpiFixedFunctionList>(options, info26);

            var info27 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.GpoFixedFunctionList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).GpoFixedFunctions,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).GpoFixedFunctions = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "GpoFixedFunctions",
                JsonPropertyName = null
            };

            properties[27] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.GpoFixedFunctionList>(options, info27);

            var info28 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.ZoneList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Zones,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Zones = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Zones",
                JsonPropertyName = null
            };

            properties[28] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.ZoneList>(options, info28);

            var info29 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.SceneList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Scenes,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Scenes = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Scenes",
                JsonPropertyName = null
            };

            properties[29] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.SceneList>(options, info29);

            var info30 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.FirmwareList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Firmwares,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Firmwares = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Firmwares",
                JsonPropertyName = null
            };

            properties[30] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.FirmwareList>(options, info30);

            var info31 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.UserList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).Users,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).Users = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Users",
                JsonPropertyName = null
            };

            properties[31] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.UserList>(options, info31);

            var info32 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.UserGroupList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).UserGroups,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).UserGroups = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UserGroups",
                JsonPropertyName = null
            };

            properties[32] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.UserGroupList>(options, info32);

            var info33 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Version>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).MinimumFirmwareVersion,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).MinimumFirmwareVersion = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MinimumFirmwareVersion",
                JsonPropertyName = null
            };

            properties[33] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Version>(options, info33);

            var info34 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.ManualAdvertList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).ManualAdverts,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).ManualAdverts = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ManualAdverts",
                JsonPropertyName = null
            };

            properties[34] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.ManualAdvertList>(options, info34);

            var info35 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.WebLinkList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).WebLinks,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).WebLinks = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "WebLinks",
                JsonPropertyName = null
            };

            properties[35] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.WebLinkList>(options, info35);

            var info36 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.DockerServerList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).DockerServers,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).DockerServers = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DockerServers",
                JsonPropertyName = null
            };

            properties[36] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.DockerServerList>(options, info36);

            var info37 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Infinity.Shared.Dtos.CustomColourList>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).CustomColours,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).CustomColours = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CustomColours",
                JsonPropertyName = null
            };

            properties[37] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Infinity.Shared.Dtos.CustomColourList>(options, info37);

            var info38 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).ManagePrefix,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).ManagePrefix = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ManagePrefix",
                JsonPropertyName = null
            };

            properties[38] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info38);

            var info39 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).MinRendererChannelNumber,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).MinRendererChannelNumber = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MinRendererChannelNumber",
                JsonPropertyName = null
            };

            properties[39] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info39);

            var info40 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = static obj => ((global::Infinity.Shared.Dtos.Data)obj).MaxRendererChannelNumber,
                Setter = static (obj, value) => ((global::Infinity.Shared.Dtos.Data)obj).MaxRendererChannelNumber = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MaxRendererChannelNumber",
                JsonPropertyName = null
            };

            properties[40] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info40);

            var info41 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Reflection.PropertyInfo[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Infinity.Shared.Dtos.Data),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TypeProperties",
                JsonPropertyName = null
            };

            properties[41] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Reflection.PropertyInfo[]>(options, info41);

            return properties;
        }
    }
}
