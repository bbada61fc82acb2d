using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Infinity.Core.Exceptions;
using Infinity.Core.Reporting;

namespace Infinity.Shared.Dtos {
    public partial class DataSourceGen : JsonSerializerContext, IJsonTypeInfoResolver {
        private static JsonPropertyInfo[] UserPropInit(JsonSerializerOptions options) {
            JsonPropertyInfo[] results = new JsonPropertyInfo[14];
            JsonPropertyInfoValues<string> nameEditor1 = new JsonPropertyInfoValues<string>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(User),
                Converter = null,
                Getter = static obj => ((User)obj).Username,
                Setter = static (obj, value) => { ((User)obj).Username = value!; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Username",
                JsonPropertyName = null,
            };
            results[0] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor1);
            JsonPropertyInfoValues<string> nameEditor2 = new JsonPropertyInfoValues<string>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(User),
                Converter = null,
                Getter = static obj => ((User)obj).Password,
                Setter = static (obj, value) => { ((User)obj).Password = value!; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Password",
                JsonPropertyName = null,
            };
            results[1] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor2);
            JsonPropertyInfoValues<string> nameEditor3 = new JsonPropertyInfoValues<string>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(User),
                Converter = null,
                Getter = static obj => ((User)obj).FullName,
                Setter = static (obj, value) => { ((User)obj).FullName = value!; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FullName",
                JsonPropertyName = null,
            };
            results[2] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor3);
            JsonPropertyInfoValues<string> nameEditor4 = new JsonPropertyInfoValues<string>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(User),
                Converter = null,
                Getter = static obj => ((User)obj).Email,
                Setter = static (obj, value) => { ((User)obj).Email = value!; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Email",
                JsonPropertyName = null,
            };
            results[3] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor4);
            JsonPropertyInfoValues<string> nameEditor5 = new JsonPropertyInfoValues<string>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(User),
                Converter = null,
                Getter = static obj => ((User)obj).Salt,
                Setter = static (obj, value) => { ((User)obj).Salt = value!; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Salt",
                JsonPropertyName = null,
            };
            results[4] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor5);
            JsonPropertyInfoValues<bool> nameEditor6 = new JsonPropertyInfoValues<bool>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(User),
                Converter = null,
                Getter = static obj => ((User)obj).AccessAll,
                Setter = static (obj, value) => { ((User)obj).AccessAll = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AccessAll",
                JsonPropertyName = null,
            };
            results[5] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor6);
            JsonPropertyInfoValues<bool> nameEditor7 = new JsonPropertyInfoValues<bool>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(User),
                Converter = null,
                Getter = static obj => ((User)obj).IsLockedOut,
                Setter = static (obj, value) => { ((User)obj).IsLockedOut = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsLockedOut",
                JsonPropertyName = null,
            };
            results[6] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor7);
            JsonPropertyInfoValues<int> nameEditor8 = new JsonPropertyInfoValues<int>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(User),
                Converter = null,
                Getter = static obj => ((User)obj).LoginAttempts,
                Setter = static (obj, value) => { ((User)obj).LoginAttempts = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LoginAttempts",
                JsonPropertyName = null,
            };
            results[7] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor8);
            JsonPropertyInfoValues<System.DateTime?> nameEditor9 = new JsonPropertyInfoValues<System.DateTime?>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(User),
                Converter = null,
                Getter = static obj => ((User)obj).LastFailedLoginAttempt,
                Setter = static (obj, value) => { ((User)obj).LastFailedLoginAttempt = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LastFailedLoginAttempt",
                JsonPropertyName = null,
            };
            results[8] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor9);
            JsonPropertyInfoValues<string> nameEditor10 = new JsonPropertyInfoValues<string>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(User),
                Converter = null,
                Getter = static obj => ((User)obj).ConnectionId,
                Setter = static (obj, value) => { ((User)obj).ConnectionId = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ConnectionId",
                JsonPropertyName = null,
            };
            results[9] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor10);
            JsonPropertyInfoValues<bool> nameEditor11 = new JsonPropertyInfoValues<bool>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static obj => ((DataObjectBase)obj).IsManual,
                Setter = static (obj, value) => { ((DataObjectBase)obj).IsManual = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsManual",
                JsonPropertyName = null,
            };
            results[10] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor11);
            JsonPropertyInfoValues<string> nameEditor12 = new JsonPropertyInfoValues<string>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static obj => ((DataObjectBase)obj).Id,
                Setter = static (obj, value) => { ((DataObjectBase)obj).Id = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
            };
            results[11] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor12);
            JsonPropertyInfoValues<object> nameEditor13 = new JsonPropertyInfoValues<object>() {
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
                JsonPropertyName = null,
            };
            results[12] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor13);
            JsonPropertyInfoValues<string> nameEditor14 = new JsonPropertyInfoValues<string>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(DataObjectBase),
                Converter = null,
                Getter = static obj => ((DataObjectBase)obj).Name,
                Setter = static (obj, value) => { ((DataObjectBase)obj).Name = value!; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
            };
            results[13] = JsonMetadataServices.CreatePropertyInfo(options, nameEditor14);
            return results;
        }

        public JsonTypeInfo<UserGroup> UserGroup {
            get => _UserGroup ?? (_UserGroup = (JsonTypeInfo<UserGroup>)Options.GetTypeInfo(typeof(UserGroup)));
        }

        private JsonTypeInfo<UserGroup> Create_UserGroup(JsonSerializerOptions options) {
            if (!TryGetTypeInfoForRuntimeCustomConverter<UserGroup>(options, out JsonTypeInfo<UserGroup> jsonTypeInfo)) {
                JsonObjectInfoValues<UserGroup> anonEditor23 = new JsonObjectInfoValues<UserGroup>() {
                    ObjectCreator = static () => new UserGroup(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => UserGroupPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = null,
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, anonEditor23);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
