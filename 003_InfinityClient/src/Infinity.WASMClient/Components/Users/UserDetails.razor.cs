using Infinity.Shared.Dtos;
using Infinity.Client.Components.Basic;
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Users
{
    public partial class UserDetails : ComponentBase
    {

    }
}
