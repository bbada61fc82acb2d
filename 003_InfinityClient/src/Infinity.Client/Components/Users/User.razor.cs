using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using System.Text.Json.Serialization;

namespace Infinity.Client.Components.Users;

public partial class User : ItemBase, IDtoRenderer<Infinity.Shared.Dtos.User>
{
}
