using System;
using System.CodeDom.Compiler;
using System.Runtime;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Infinity.Shared.Dtos;

namespace Infinity.Shared.Dtos;

public partial class DataSourceGen : JsonSerializerContext, IJsonTypeInfoResolver
{
	private static JsonPropertyInfo[] SourcePropInit(JsonSerializerOptions options)
	{
		JsonPropertyInfo[] array = new JsonPropertyInfo[23]
		{
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<CommandStrings>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = null,
				Setter = null,
				IgnoreCondition = JsonIgnoreCondition.Always,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "CommandString",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).LastSceneAction,
				Setter = delegate(object obj, string value)
				{
					((Source)obj).LastSceneAction = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "LastSceneAction",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<bool>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).VoxGating,
				Setter = delegate(object obj, bool value)
				{
					((Source)obj).VoxGating = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "VoxGating",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<bool>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).VoxIndicaton,
				Setter = delegate(object obj, bool value)
				{
					((Source)obj).VoxIndicaton = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "VoxIndicaton",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<float?>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).VoxDelay,
				Setter = delegate(object obj, float? value)
				{
					((Source)obj).VoxDelay = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "VoxDelay",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<int?>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).VoxThreshold,
				Setter = delegate(object obj, int? value)
				{
					((Source)obj).VoxThreshold = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "VoxThreshold",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<bool>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).VoxOn,
				Setter = delegate(object obj, bool value)
				{
					((Source)obj).VoxOn = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "VoxOn",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).SceneId,
				Setter = delegate(object obj, string value)
				{
					((Source)obj).SceneId = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "SceneId",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).Node,
				Setter = delegate(object obj, string value)
				{
					((Source)obj).Node = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Node",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).MulticastAddress,
				Setter = delegate(object obj, string value)
				{
					((Source)obj).MulticastAddress = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "MulticastAddress",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<bool>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).Enabled,
				Setter = delegate(object obj, bool value)
				{
					((Source)obj).Enabled = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Enabled",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<int>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).BitRate,
				Setter = delegate(object obj, int value)
				{
					((Source)obj).BitRate = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "BitRate",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<int?>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).Channel,
				Setter = delegate(object obj, int? value)
				{
					((Source)obj).Channel = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Channel",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<int>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).Index,
				Setter = delegate(object obj, int value)
				{
					((Source)obj).Index = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Index",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<bool>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).IsTemp,
				Setter = delegate(object obj, bool value)
				{
					((Source)obj).IsTemp = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "IsTemp",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<bool>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).IsIntercom,
				Setter = delegate(object obj, bool value)
				{
					((Source)obj).IsIntercom = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "IsIntercom",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).SDP,
				Setter = delegate(object obj, string value)
				{
					((Source)obj).SDP = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "SDP",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).BackgroundColour,
				Setter = delegate(object obj, string value)
				{
					((Source)obj).BackgroundColour = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "BackgroundColour",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(Source),
				Converter = null,
				Getter = (object obj) => ((Source)obj).ForegroundColour,
				Setter = delegate(object obj, string value)
				{
					((Source)obj).ForegroundColour = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "ForegroundColour",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<bool>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(DataObjectBase),
				Converter = null,
				Getter = (object obj) => ((DataObjectBase)obj).IsManual,
				Setter = delegate(object obj, bool value)
				{
					((DataObjectBase)obj).IsManual = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "IsManual",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = true,
				DeclaringType = typeof(DataObjectBase),
				Converter = null,
				Getter = (object obj) => ((DataObjectBase)obj).Id,
				Setter = delegate(object obj, string value)
				{
					((DataObjectBase)obj).Id = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Id",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<object>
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
				NumberHandling = null,
				PropertyName = "Meta",
				JsonPropertyName = null
			}),
			JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(DataObjectBase),
				Converter = null,
				Getter = (object obj) => ((DataObjectBase)obj).Name,
				Setter = delegate(object obj, string value)
				{
					((DataObjectBase)obj).Name = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Name",
				JsonPropertyName = null
			})
		};
		return array;
	}

	public JsonTypeInfo<SourceList> SourceList => _SourceList ?? (_SourceList = (JsonTypeInfo<SourceList>)(object)Options.GetTypeInfo(typeof(SourceList)));

	private JsonTypeInfo<SourceList> Create_SourceList(JsonSerializerOptions options)
	{
		if (!TryGetTypeInfoForRuntimeCustomConverter<SourceList>(options, out var jsonTypeInfo))
		{
			JsonCollectionInfoValues<SourceList> values = new JsonCollectionInfoValues<SourceList>
			{
				ObjectCreator = () => new SourceList(),
				SerializeHandler = SourceListSerializeHandler
			};
			jsonTypeInfo = JsonMetadataServices.CreateListInfo<SourceList, Source>(options, values);
			jsonTypeInfo.NumberHandling = null;
		}
		jsonTypeInfo.OriginatingResolver = this;
		return jsonTypeInfo;
	}

	private void SourceListSerializeHandler(Utf8JsonWriter writer, SourceList value)
	{
		if (value == null)
		{
			writer.WriteNullValue();
			return;
		}
		writer.WriteStartArray();
		for (int i = 0; i < value.Count; i++)
		{
			JsonSerializer.Serialize(writer, value[i], Source);
		}
		writer.WriteEndArray();
	}

	public JsonTypeInfo<User> User => _User ?? (_User = (JsonTypeInfo<User>)(object)Options.GetTypeInfo(typeof(User)));

	private JsonTypeInfo<User> Create_User(JsonSerializerOptions options)
	{
		if (!TryGetTypeInfoForRuntimeCustomConverter<User>(options, out var jsonTypeInfo))
		{
			JsonObjectInfoValues<User> values = default(JsonObjectInfoValues<User>);
			values.ObjectCreator = () => new User();
			values.ObjectWithParameterizedConstructorCreator = null;
			values.PropertyMetadataInitializer = (JsonSerializerContext _) => UserPropInit(options);
			values.ConstructorParameterMetadataInitializer = null;
			values.SerializeHandler = null;
			jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, values);
			jsonTypeInfo.NumberHandling = null;
		}
		jsonTypeInfo.OriginatingResolver = this;
		return jsonTypeInfo;
	}
}
