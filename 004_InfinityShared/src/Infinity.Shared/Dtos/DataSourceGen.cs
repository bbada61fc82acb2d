using System.Text.Json;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos;

[JsonSerializable(typeof(Data))]
public partial class DataSourceGen : JsonSerializerContext;
