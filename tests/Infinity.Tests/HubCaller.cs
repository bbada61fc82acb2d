using System.Security.Claims;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.SignalR;

namespace Infinity.Tests;

/// <summary>Stands for the hub's calling connection when a test sends a command as the hub does.</summary>
internal class HubCaller(string connectionId) : HubCallerContext
{
    public override string ConnectionId => connectionId;
    public override string UserIdentifier => null;
    public override ClaimsPrincipal User => null;
    public override IDictionary<object, object> Items { get; } = new Dictionary<object, object>();
    public override IFeatureCollection Features { get; } = new FeatureCollection();
    public override CancellationToken ConnectionAborted => default;
    public override void Abort() { }
}
