using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    [JsonSerializable(typeof(Data))]
    [JsonSerializable(typeof(DataList))]
    [JsonSerializable(typeof(DataObjectBase))]
    [JsonSerializable(typeof(Source))]
    [JsonSerializable(typeof(VirtualPort))]
    [JsonSerializable(typeof(VirtualPortList))]
    [JsonSerializable(typeof(CommandStrings))]
    [JsonSerializable(typeof(Destination))]
    [JsonSerializable(typeof(UserGroupList))]
    [JsonSerializable(typeof(UserGroup))]
    [JsonSerializable(typeof(UserList))]
    [JsonSerializable(typeof(User))]
    [JsonSerializable(typeof(WebLink))]
    [JsonSourceGenerationOptions(DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
    public partial class DataSourceGen : JsonSerializerContext
    {
    }
}
