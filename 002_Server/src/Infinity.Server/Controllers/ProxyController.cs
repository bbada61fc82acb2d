/*
 * Reverse-proxies dashboard requests either to configured web links or to devices from the data
 * pack. Plain HTTP goes through a YARP forwarder, and WebSocket frames are relayed by hand. Each
 * action resolves a target address from the route id, rejects unknown ids and unauthenticated
 * identities, and then calls HandleHttp or HandleWebsocket. Device routes fetch per-device
 * credentials and pass them to CustomHttpTransformer through HttpContext.Items, so those items
 * must be set before SendAsync runs. The transformer then adds Basic authentication, copies
 * cookies and headers, strips the proxy prefix from the path and builds the destination URI.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Text;
using Infinity.Server.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Mvc;
using Yarp.ReverseProxy.Forwarder;

namespace Infinity.Server.Controllers;

/// <summary>
/// Literal "weblink" templates take routing precedence over the {id}/{*path} catch-alls, so a
/// request whose first segment is "weblink" reaches the web-link actions rather than the device
/// actions.
/// </summary>
[ApiController]
[Route("[controller]")]
public class ProxyController : ControllerBase
{
    /// <summary>
    /// Performs the actual HTTP forwarding, sending through httpInvoker as the outbound client.
    /// </summary>
    private readonly IHttpForwarder forwarder;
    private readonly HttpMessageInvoker httpInvoker;
    /// <summary>
    /// Source of web links and devices; its Data is read on every request to resolve the route id.
    /// </summary>
    private readonly DataService dataService;
    /// <summary>
    /// Supplies the per-device username and password that the transformer turns into a Basic
    /// Authorization header.
    /// </summary>
    private readonly PanelSecurityService panelSecurityService;

    // Configuration for the forwarder (timeouts, etc.)
    private readonly ForwarderRequestConfig forwarderConfig;

    // Custom transform that removes the proxy prefix from the path and copies authentication headers, etc.
    private readonly HttpTransformer transformer;

    public ProxyController(
        IHttpForwarder httpForwarder,
        HttpMessageInvoker httpInvoker,
        DataService dataService, 
        PanelSecurityService panelSecurityService)
    {
        this.forwarder = httpForwarder;
        this.httpInvoker = httpInvoker;
        this.dataService = dataService;
        this.panelSecurityService = panelSecurityService;

        // When the upstream exchange stays idle past this limit, the forwarder reports
        // RequestTimedOut, which HandleHttp maps to 504.
        forwarderConfig = new ForwarderRequestConfig
        {
            ActivityTimeout = TimeSpan.FromSeconds(100)
        };

        // The transformer has no fields, so per-request data reaches it only through
        // HttpContext.Items.
        transformer = new CustomHttpTransformer();
    }

    /// <summary>
    /// Looks up the base URL for the weblink from the datapack.
    /// </summary>
    private string GetWebLinkUrl(string id)
    {
        // Matching is exact and case-sensitive. With duplicate ids the first link wins, and an
        // unknown id yields null, which callers turn into 404.
        var link = dataService.Data.WebLinks.FirstOrDefault(x => x.Id == id);
        return link?.Address;
    }

    [HttpGet("weblink/{id}")]
    [HttpGet("weblink/{id}/{*path}")]
    public async Task<IActionResult> ProxyWebLinkGet(string id)
    {
        Console.WriteLine("ProxyWebLinkGet was called with id=" + id);
        var user = HttpContext.User; // The JWT-based identity

        // Comparing with false lets a null Identity through, because the comparison is then false
        // rather than true; only an identity that reports itself unauthenticated gets 401.
        if (user.Identity?.IsAuthenticated == false)
        {
            return Unauthorized("User is not authenticated in Dashboard.");
        }

        var targetBase = GetWebLinkUrl(id);
        if (string.IsNullOrEmpty(targetBase))
        {
            Console.WriteLine("GetWebLinkUrl returned null for id=" + id);
            return NotFound();
        }

        if (!targetBase.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !targetBase.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            targetBase = "http://" + targetBase;
        }

        Console.WriteLine("Forwarding request to: " + targetBase);
        // No Items are set on the web-link path, so the transformer adds no Basic header and
        // forwards only the browser's own Authorization header and cookies.
        var result = await HandleHttp(forwarder, httpInvoker, targetBase);
        return result;
    }

    [HttpPut("weblink/{id}")]
    [HttpPut("weblink/{id}/{*path}")]
    public async Task<IActionResult> ProxyWebLinkPut(string id)
    {
        // Unlike the GET action, the link is resolved before authentication, so an unknown id
        // yields 404 even for an unauthenticated caller.
        var targetBase = GetWebLinkUrl(id);
        if (string.IsNullOrEmpty(targetBase))
        {
            return NotFound();
        }

        var user = HttpContext.User; // The JWT-based identity

        if (user.Identity?.IsAuthenticated == false)
        {
            return Unauthorized("User is not authenticated.");
        }

        if (!targetBase.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !targetBase.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            targetBase = "http://" + targetBase;
        }

        var result = await HandleHttp(forwarder, httpInvoker, targetBase);
        return result;
    }

    /// <summary>
    /// Forwards PUT requests to a device's web API with stored device credentials, following the
    /// same steps as the non-WebSocket branch of ProxyRequest.
    /// </summary>
    [HttpPut("{id}/{*path}")]
    public async Task<IActionResult> ProxyPutRequest(string id)
    {
        var device = dataService.Data.GetDeviceByIdScene(id, null);

        if (device is null)
        {
            return NotFound();
        }

        var user = HttpContext.User; // The JWT-based identity

        if (user.Identity?.IsAuthenticated == false)
        {
            return Unauthorized("User is not authenticated.");
        }

        // Maps the concrete device class to a credential category. Any other type throws here,
        // outside HandleHttp's try, so the exception leaves the action instead of becoming a proxy
        // error result.
        PanelSecurityDeviceType deviceType = device switch
        {
            Intercom => PanelSecurityDeviceType.Panel,
            Node => PanelSecurityDeviceType.Node,
            ExpansionPanel => PanelSecurityDeviceType.ExpansionPanel,
            _ => throw new InvalidOperationException("Unsupported device type") // Fallback
        };

        var (username, password) = panelSecurityService.GetDeviceCredentials(deviceType, device.Id);

        // CustomHttpTransformer reads these two keys while building the outbound request, so they
        // must be set before HandleHttp runs.
        HttpContext.Items["panelUserName"] = username;
        HttpContext.Items["panelPassword"] = password;

        var hasWebApi = device as IHasWebApi;
        var targetBase = hasWebApi != null
            ? hasWebApi.WebPort.HasValue
                ? $"{device.IpAddress}:{hasWebApi.WebPort.Value}"
                : device.IpAddress
            : device.IpAddress ?? "";

        // Only web-API devices are rejected here on an empty address; for other devices an empty
        // target reaches HandleHttp, which answers 400.
        if (hasWebApi != null && string.IsNullOrEmpty(targetBase))
        {
            return NotFound();
        }

        HttpContext.Items["deviceAddress"] = targetBase;

        var result = await HandleHttp(forwarder, httpInvoker, targetBase);
        return result;
    }
    
    /// <summary>
    /// Serves both plain GETs and WebSocket upgrades on the same route. The upgrade branch does no
    /// credential lookup and bypasses the YARP forwarder.
    /// </summary>
    [HttpGet("{id}/{*path}")]
    public async Task<IActionResult> ProxyRequest(string id)
    {
        if (HttpContext.WebSockets.IsWebSocketRequest)
        {
            var device1 = dataService.Data.GetDeviceByIdScene(id, null);
            if (device1 is null)
            {
                return NotFound();
            }

            if (HttpContext.User.Identity?.IsAuthenticated == false)
            {
                return Unauthorized("User is not authenticated.");
            }

            // The WebSocket target is built the same way as for HTTP, but no credentials are
            // placed in Items on this branch.
            var hasWebApi1 = device1 as IHasWebApi;
            var targetBase1 = hasWebApi1 != null
                ? hasWebApi1.WebPort.HasValue
                    ? $"{device1.IpAddress}:{hasWebApi1.WebPort.Value}"
                    : device1.IpAddress
                : device1.IpAddress ?? "";

            if (hasWebApi1 != null && string.IsNullOrEmpty(targetBase1))
            {
                return NotFound();
            }

            var wsResult = await HandleWebsocket(id, targetBase1);
            return wsResult;
        }

        // Plain GET follows the same flow as ProxyPutRequest: device lookup, authentication check,
        // credential lookup, target build, then forwarding.
        var device = dataService.Data.GetDeviceByIdScene(id, null);

        if (device is null)
        {
            return NotFound();
        }

        var user = HttpContext.User; // The JWT-based identity

        if (user.Identity?.IsAuthenticated == false)
        {
            return Unauthorized("User is not authenticated.");
        }

        PanelSecurityDeviceType deviceType = device switch
        {
            Intercom => PanelSecurityDeviceType.Panel,
            Node => PanelSecurityDeviceType.Node,
            ExpansionPanel => PanelSecurityDeviceType.ExpansionPanel,
            _ => throw new InvalidOperationException("Unsupported device type") // Fallback
        };

        var (username, password) = panelSecurityService.GetDeviceCredentials(deviceType, device.Id);

        HttpContext.Items["panelUserName"] = username;
        HttpContext.Items["panelPassword"] = password;

        var hasWebApi = device as IHasWebApi;
        var targetBase = hasWebApi != null
            ? hasWebApi.WebPort.HasValue
                ? $"{device.IpAddress}:{hasWebApi.WebPort.Value}"
                : device.IpAddress
            : device.IpAddress ?? "";

        if (hasWebApi != null && string.IsNullOrEmpty(targetBase))
        {
            return NotFound();
        }

        HttpContext.Items["deviceAddress"] = targetBase;

        var result = await HandleHttp(forwarder, httpInvoker, targetBase);
        return result;
    }

    // ---------------------------------------------
    // Shared Helpers
    // ---------------------------------------------

    private async Task<IActionResult> HandleHttp(IHttpForwarder httpForwarder, HttpMessageInvoker httpInvoker, string target)
    {
        // Normalizes the target into an absolute prefix with a scheme and a trailing slash,
        // forwards through YARP, and turns forwarder failures into status results.
        try
        {
            // Check that the target is valid
            if (string.IsNullOrWhiteSpace(target))
            {
                return StatusCode(400, "Proxy error: The target URL is null or empty.");
            }

            // Ensure the target URL has a valid scheme
            if (!target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                target = "http://" + target;
            }

            if (!target.EndsWith("/"))
            {
                target += "/";
            }

            var error = ForwarderError.None;
            try
            {
                // SendAsync writes the upstream response straight into HttpContext.Response and
                // reports most failures as a ForwarderError instead of throwing. RequestAborted
                // ties the upstream call to the client connection.
                error = await httpForwarder.SendAsync(
                    HttpContext,
                    target,
                    httpInvoker,
                    forwarderConfig,
                    transformer,
                    HttpContext.RequestAborted
                );
            }
            catch (OperationCanceledException)
            {
                // 499 is a non-standard client-closed status, used here because the client has
                // already gone.
                return StatusCode(499, "Proxy error: The request was canceled by the client.");
            }
            catch (Exception ex)
            {
                return StatusCode(500, $"Proxy error (500 Internal Server Error): An exception occurred while forwarding the request. Details: {ex.Message}");
            }

            // A status can only be set while headers are unsent. Once the forwarder has started
            // the response, the partial response stands and the error is not reported.
            if (error != ForwarderError.None && !HttpContext.Response.HasStarted)
            {
                // Failures on either leg mostly become 502, client cancellation becomes 499 and
                // timeouts become 504.
                return error switch
                {
                    ForwarderError.None => new EmptyResult(),
                    ForwarderError.RequestCreation => StatusCode(502, "Proxy error (502 Bad Gateway): Failed to create the request for the destination, which may be due to configuration or network issues."),
                    ForwarderError.Request => StatusCode(502, "Proxy error (502 Bad Gateway): Failed to send the request to the destination. This typically indicates that the upstream server did not return a valid response."),
                    ForwarderError.RequestCanceled => StatusCode(499, "Proxy error: The request was canceled by the client."),
                    ForwarderError.RequestBodyCanceled => StatusCode(502, "Proxy error (502 Bad Gateway): The request body transfer was canceled, resulting in an incomplete request to the destination."),
                    ForwarderError.RequestBodyClient => StatusCode(502, "Proxy error (502 Bad Gateway): The client failed to send the complete request body, causing the destination to receive an invalid or partial request."),
                    ForwarderError.RequestBodyDestination => StatusCode(502, "Proxy error (502 Bad Gateway): The destination was unable to process the request body correctly, which led to an invalid response."),
                    ForwarderError.ResponseHeaders => StatusCode(502, "Proxy error (502 Bad Gateway): Received invalid or incomplete response headers from the destination, indicating a communication issue with the upstream server."),
                    ForwarderError.ResponseBodyCanceled => StatusCode(502, "Proxy error (502 Bad Gateway): The response body transfer was canceled, resulting in an incomplete response from the destination."),
                    ForwarderError.ResponseBodyClient => StatusCode(502, "Proxy error (502 Bad Gateway): Failed to deliver the full response body to the client, likely due to network or transmission issues."),
                    ForwarderError.ResponseBodyDestination => StatusCode(502, "Proxy error (502 Bad Gateway): The destination failed to provide the complete response body, leading to a bad gateway error."),
                    ForwarderError.UpgradeRequestCanceled => StatusCode(502, "Proxy error (502 Bad Gateway): The upgrade request was canceled, preventing a successful protocol upgrade."),
                    ForwarderError.UpgradeRequestClient => StatusCode(502, "Proxy error (502 Bad Gateway): The client failed to upgrade the request as required, resulting in an incompatible protocol exchange."),
                    ForwarderError.UpgradeRequestDestination => StatusCode(502, "Proxy error (502 Bad Gateway): The destination failed to upgrade the request, which caused a breakdown in the protocol switch."),
                    ForwarderError.UpgradeResponseCanceled => StatusCode(502, "Proxy error (502 Bad Gateway): The upgrade response was canceled, so the connection upgrade could not be completed."),
                    ForwarderError.UpgradeResponseClient => StatusCode(502, "Proxy error (502 Bad Gateway): The client did not properly handle the upgrade response, resulting in an unsuccessful protocol upgrade."),
                    ForwarderError.UpgradeResponseDestination => StatusCode(502, "Proxy error (502 Bad Gateway): The destination did not handle the upgrade response correctly, leading to a failed connection upgrade."),
                    ForwarderError.NoAvailableDestinations => StatusCode(502, "Proxy error (502 Bad Gateway): No available destinations to route the request. The proxy couldn’t find a valid upstream server."),
                    ForwarderError.RequestTimedOut => StatusCode(504, "Proxy error: The request timed out."),
                    ForwarderError.UpgradeActivityTimeout => StatusCode(504, "Proxy error: The upgrade activity timed out."),
                    _ => StatusCode(502, $"Proxy error (502 Bad Gateway): An unknown error occurred ({error}).")
                };
            }

            // EmptyResult leaves the response the forwarder already wrote untouched.
            return new EmptyResult();
        }
        catch (Exception ex)
        {
            // Catches anything thrown outside the SendAsync block, such as during target
            // normalization.
            return StatusCode(500, $"Proxy error (500 Internal Server Error): An unexpected error occurred. Details: {ex.Message}");
        }
    }

    private async Task<IActionResult> HandleWebsocket(string id, string ip)
    {
        // Declared before the try so the catch can close the socket when acceptance succeeded but
        // a later step failed.
        WebSocket clientSocket = default!;
        try
        {
            // The upgrade is accepted before the path is checked or the upstream is connected, so
            // later failures can only be signalled by closing the socket.
            clientSocket = await HttpContext.WebSockets.AcceptWebSocketAsync();

            if (HttpContext.Request.Path == PathString.Empty || HttpContext.Request.Path.HasValue == false)
            {
                return NotFound();
            }

            // For id "dev1", "/proxy/dev1/ws/events" becomes "/ws/events". The replace is
            // case-sensitive and removes every occurrence, not just the leading one.
            var path = HttpContext.Request.Path!.Value!.Replace("/proxy/" + id, "");
            // Upstream WebSocket connections use unencrypted ws regardless of how the client
            // connected.
            var scheme = "ws";
            // QueryString keeps its leading '?', so "?a=1" is appended verbatim.
            var targetUri = $"{scheme}://{ip}{path}{HttpContext.Request.QueryString}";

            var uri = new Uri(targetUri);

            // Disposed when the method exits, after both relay loops have finished.
            using var serverSocket = new ClientWebSocket();
            await serverSocket.ConnectAsync(uri, CancellationToken.None);

            // Relays both directions concurrently and completes only when both loops end, each one
            // when its source leaves the Open state.
            await Task.WhenAll(
                ForwardWebSocketMessages(clientSocket, serverSocket),
                ForwardWebSocketMessages(serverSocket, clientSocket));
        }
        catch
        {
            // Only an open client socket is closed here; the upstream socket is released by its
            // using declaration.
            if (clientSocket?.State == WebSocketState.Open)
            {
                await clientSocket.CloseAsync(WebSocketCloseStatus.InternalServerError, "Internal server error", CancellationToken.None);
            }
        }

        return new EmptyResult();
    }

    private static async Task ForwardWebSocketMessages(WebSocket source, WebSocket destination)
    {
        // Messages larger than 4 KiB arrive over several receives; EndOfMessage is passed through
        // so the destination sees the same message boundaries.
        var buffer = new byte[1024 * 4];

        while (source.State == WebSocketState.Open)
        {
            var received = await source.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);

            // After a Close frame the source leaves the Open state, so the loop ends once the
            // close has been passed to the destination.
            if (received.MessageType == WebSocketMessageType.Close)
            {
                await destination.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            }
            else
            {
                await destination.SendAsync(new ArraySegment<byte>(buffer, 0, received.Count), received.MessageType, received.EndOfMessage, CancellationToken.None);
            }
        }
    }
}

/// <summary>
/// Builds the outbound request itself instead of relying on the base transformer's copying: it adds
/// credentials, cookies and headers, and rewrites the URI.
/// </summary>
public class CustomHttpTransformer : HttpTransformer
{
    public override async ValueTask TransformRequestAsync(
        HttpContext httpContext,
        HttpRequestMessage proxyRequest,
        string destinationPrefix,
        CancellationToken cancellationToken)
    {
        // Both keys are absent on web-link routes, so the casts yield null and AddAuthentication
        // adds nothing.
        var username = httpContext.Items["panelUserName"] as string;
        var password = httpContext.Items["panelPassword"] as string;

        var path = httpContext.Request.Path.Value;
        
        // 1) Add authentication
        AddAuthentication(proxyRequest, username, password);

        // 2) Forward cookies from browser
        ForwardCookies(httpContext, proxyRequest);

        // 3) Forward all other headers minus sec- ones
        ForwardAllHeaders(httpContext, proxyRequest);

        // 4) Forward Authorization header
        ForwardAuthorization(httpContext, proxyRequest);
        
        // 5) Copy the original request stream
        ForwardContent(httpContext, proxyRequest);

        // 6) Rewrite the path
        path = RemoveProxyIpFromPath(path);

        var queryString = httpContext.Request.QueryString.Value; // includes leading '?'

        destinationPrefix = FormatDestinationPrefix(destinationPrefix);
        var newUri = destinationPrefix.TrimEnd('/') + path + queryString;

        proxyRequest.RequestUri = new Uri(newUri);

        await Task.CompletedTask;
    }

    /// <summary>
    /// Copies the original request body stream if present, plus its Content-Type/Length headers.
    /// </summary>
    private static void ForwardContent(HttpContext httpContext, HttpRequestMessage proxyRequest)
    {
        // A request without a positive Content-Length (for example a chunked one) or without a
        // Content-Type leaves proxyRequest.Content untouched.
        if (httpContext.Request.ContentLength is > 0 && httpContext.Request.ContentType != null)
        {
            proxyRequest.Content = new StreamContent(httpContext.Request.Body);
            proxyRequest.Content.Headers.ContentType =
                new MediaTypeHeaderValue(httpContext.Request.ContentType);

            if (httpContext.Request.ContentLength.HasValue)
            {
                proxyRequest.Content.Headers.ContentLength = httpContext.Request.ContentLength;
            }
        }
    }

    /// <summary>
    /// Ensures the destination prefix ends with a slash.
    /// </summary>
    private static string FormatDestinationPrefix(string destinationPrefix)
    {
        if (!destinationPrefix.EndsWith('/'))
        {
            destinationPrefix += "/";
        }

        return destinationPrefix;
    }

    /// <summary>
    /// Removes either:
    ///   - /proxy/&lt;something&gt;/...       (standard IP-based route)
    ///   - /proxy/weblink/&lt;something&gt;/... (if "weblink" is the first segment)
    /// </summary>
    private static string RemoveProxyIpFromPath(string originalPath)
    {
        if (string.IsNullOrEmpty(originalPath))
        {
            return originalPath;
        }

        // e.g. '/proxy/weblink/{id}/path/etc' => segments might look like ["proxy", "weblink", "{id}", "path", ...]
        var segments = originalPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // If we have [ "proxy", ... ]
        if (segments is { Length: > 0 } && segments[0].Equals("proxy", StringComparison.OrdinalIgnoreCase))
        {
            // We'll strip off the first 2 or 3 segments depending on whether "weblink" is used or an IP/ID
            int segmentsToStrip = 2;
            if (segments.Length > 1 && segments[1].Equals("weblink", StringComparison.OrdinalIgnoreCase))
            {
                // If /proxy/weblink/..., we need to remove 3 total: proxy, weblink, <id>
                segmentsToStrip = 3;
            }

            // "/proxy/weblink/abc/api/status" loses three segments and gives "/api/status".
            // "/proxy/dev1" has nothing left and gives "/". Empty segments are collapsed and a
            // trailing slash is dropped.
            if (segments.Length > segmentsToStrip)
            {
                return "/" + string.Join("/", segments.Skip(segmentsToStrip));
            }
            
            return "/";
        }

        // Paths whose first segment is not "proxy" pass through unchanged.
        return originalPath;
    }

    /// <summary>
    /// Forwards the Authorization header from the browser, if any.
    /// </summary>
    private static void ForwardAuthorization(HttpContext httpContext, HttpRequestMessage proxyRequest)
    {
        // Several values are joined into one comma-separated string by StringValues.ToString.
        if (httpContext.Request.Headers.TryGetValue("Authorization", out var authHeaderValues))
        {
            proxyRequest.Headers.TryAddWithoutValidation("Authorization", authHeaderValues.ToString());
        }
    }

    /// <summary>
    /// Copies all cookies from the browser request into the outbound request, except for the dashboard's own cookies.
    /// </summary>
    private static void ForwardCookies(HttpContext httpContext, HttpRequestMessage proxyRequest)
    {
        if (httpContext.Request.Headers.TryGetValue("Cookie", out var cookieValues))
        {
            // Given "a=1; Infinity.Dashboard.Session=x", only "a=1" is forwarded. When every
            // cookie is filtered out, no Cookie header is sent at all.
            var filteredCookies = cookieValues
                .ToString()
                .Split(';')
                .Select(cookie => cookie.Trim())
                .Where(cookie => !cookie.StartsWith("Infinity.Dashboard"))
                .ToArray();

            if (filteredCookies.Length > 0)
            {
                var filteredCookieString = string.Join("; ", filteredCookies);
                proxyRequest.Headers.TryAddWithoutValidation("Cookie", filteredCookieString);
            }
        }
    }

    /// <summary>
    /// Iterates over all headers in the original request, skipping any that start with "sec-", and adds them to the proxy request.
    /// </summary>
    private static void ForwardAllHeaders(HttpContext httpContext, HttpRequestMessage proxyRequest)
    {
        // Host is skipped so the client derives it from the rewritten URI, and Cookie is skipped
        // because ForwardCookies supplies a filtered one. These key comparisons are
        // case-sensitive.
        foreach (var header in httpContext.Request.Headers)
        {
            // We skip anything starting with "sec-" to avoid browser security issues
            if (header.Key.StartsWith("sec-"))
                continue;

            // Skip the original Host header
            if (header.Key == "Host")
                continue;
            
            // Skip the original cookie header
            if (header.Key == "Cookie")
                continue;
            
            // Headers the request collection rejects, such as content headers, are tried on
            // Content instead and dropped when Content is null.
            if (!proxyRequest.Headers.TryAddWithoutValidation(header.Key, header.Value.ToArray()))
            {
                proxyRequest.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value.ToArray());
            }
        }
    }

    /// <summary>
    /// If username/password are available, sets the Basic Auth header on the proxy request.
    /// </summary>
    private static void AddAuthentication(HttpRequestMessage proxyRequest, string username, string password)
    {
        // Either value being non-empty adds the header: username "admin" with a null password
        // encodes "admin:". ASCII encoding turns non-ASCII characters into '?'.
        if (!string.IsNullOrEmpty(username) || !string.IsNullOrEmpty(password))
        {
            var authenticationString = $"{username}:{password}";
            var base64EncodedAuthenticationString = Convert.ToBase64String(Encoding.ASCII.GetBytes(authenticationString));

            proxyRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", base64EncodedAuthenticationString);
        }
    }
}
