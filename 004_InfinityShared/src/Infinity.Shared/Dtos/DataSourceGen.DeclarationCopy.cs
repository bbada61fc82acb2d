#pragma warning disable

using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos;

[JsonSerializable(typeof(Data))]
public partial class DataSourceGen : JsonSerializerContext
{
}
