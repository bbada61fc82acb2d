using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Users
{
    public partial class UserDetails : ComponentBase
    {

    }
}
