/*
 * ASP.NET Core middleware that, while the static IsEnabled flag is set, lets a request through
 * only when a user identity can be found for it. Auth pages, index, error and static-asset paths
 * pass unchecked. Otherwise the user name comes from the request's claims. If the request is not
 * authenticated, the Infinity.Dashboard.jwtToken cookie is checked through
 * SecurityCommandProcessor, and when it is valid its payload replaces context.User. Requests left
 * without a user are sent to login, or get 401 for negotiate and test paths.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Security.Claims;
using System.Text.Json;
using System.Text;
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services;
using Infinity.Server.Services.CommandPipeline.CommandProcessors;

namespace Infinity.Server.Middleware
{
    public class JwtValidationMiddleware
    {
        // An list of safe URIs that do not need the JWT validation
        private static readonly List<string> _safeList = new List<string>
        {
            "/_framework",
            "/css",
            "/js",
            "/lib",
            "/login"
        };

        // Property to enable or disable the middleware
        public static bool IsEnabled { get; set; }

        // Private fields for dependencies
        private readonly RequestDelegate _next;

        // Constructor to inject dependencies
        public JwtValidationMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// Dependencies other than next are taken as InvokeAsync parameters, so ASP.NET Core
        /// resolves them from the request's services on each call.
        /// </summary>
        public async Task InvokeAsync(HttpContext context,
                                      IConfiguration configuration,
                                      ILogger<JwtValidationMiddleware> logger,
                                      InfinityApiService infinityApiService,
                                      DataService dataService)
        {
            // If the middleware is disabled, move to the next request delegate
            if (!IsEnabled)
            {
                await _next(context);
                return;
            }

            // Checks compare PathBase plus Path, lowercased. Under a PathBase of /app, a request
            // for /css/site.css is compared as /app/css/site.css.
            var path = (context.Request.PathBase + context.Request.Path).ToString().ToLowerInvariant();
            var method = context.Request.Method;
            // The placeholder stands in for a missing remote address in the log lines.
            var ipAddress = context.Connection.RemoteIpAddress?.ToString() ?? "?.?.?.?";

            // Check if the URI is in the safe list or starts with /auth/
            if (path.StartsWith("/auth/", StringComparison.OrdinalIgnoreCase) || path.Equals("/auth", StringComparison.OrdinalIgnoreCase)
                || path.Equals("/index.html", StringComparison.OrdinalIgnoreCase)
                || path.Equals("/error", StringComparison.OrdinalIgnoreCase)
                || _safeList.Any(s => path.StartsWith(s, StringComparison.OrdinalIgnoreCase)))
            {
                // Allow the exception for the auth endpoint or static files
                logger.LogDebug("WEBAUTH JWT open resource {ipAddress} {method} {path}", ipAddress, method, path);
                // Open resources skip every identity check below.
                await _next(context);
                return;
            }

            // Read the user identity from the claims
            string username = context.User.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? context.User.FindFirst(ClaimTypes.Email)?.Value ?? context.User.FindFirst("email")?.Value ?? context.User.Identity?.Name;

            // Fallback: If no standard Microsoft claim, try decoding JWT cookie manually
            if (context.User?.Identity == null || !context.User.Identity.IsAuthenticated)
            {
                // The cookie is read only when the request is not authenticated; an authenticated
                // request keeps whatever its claims gave.
                var jwt = context.Request.Cookies["Infinity.Dashboard.jwtToken"];
                if (!string.IsNullOrEmpty(jwt))
                {
                    // A JWT is header.payload.signature, so a valid token splits into exactly
                    // three parts.
                    var parts = jwt.Split('.');
                    // Single throws unless exactly one SecurityCommandProcessor is registered
                    // among the ICommandProcessor services.
                    var security = context.RequestServices.GetServices<ICommandProcessor>().OfType<SecurityCommandProcessor>().Single();
                    // Auth0 tokens are checked with ValidateAuth0Token; other tokens are checked
                    // with Jwt.DecodeJwtToken and the Secrets:Login value. A non-null result
                    // counts as valid, and the payload is decoded only after that.
                    if (parts.Length == 3 && (security.IsAuth0Token(jwt) ? await security.ValidateAuth0Token(jwt) != null : Jwt.DecodeJwtToken(jwt, configuration.GetValue<string>("Secrets:Login")!) != null))
                    {
                        // The payload is base64url without padding. It is padded to a multiple of
                        // 4: a 22-character segment gets (4 - 22 % 4) % 4 = 2 '=' characters,
                        // while a 24-character one gets (4 - 0) % 4 = 0.
                        var payload = parts[1];
                        // pad
                        payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                        // Mapping '-' to '+' and '_' to '/' turns the base64url alphabet into
                        // standard base64 before decoding the UTF-8 JSON.
                        var json = Encoding.UTF8.GetString(Convert.FromBase64String(payload.Replace('-','+').Replace('_','/')));
                        var doc = JsonDocument.Parse(json);
                        var root = doc.RootElement;
                        var email = root.TryGetProperty("email", out var v1) ? v1.GetString() : null;
                        var name = root.TryGetProperty("name", out var v2) ? v2.GetString() : null;
                        var sub = root.TryGetProperty("sub", out var v3) ? v3.GetString() : null;
                        // The cookie's name claim is preferred, then email, then sub.
                        username = name ?? email ?? sub;

                        // Inject ClaimsPrincipal so downstream components see it
                        if (!string.IsNullOrEmpty(username))
                        {
                            // Only non-empty values become claims: email maps to Email, name to
                            // Name and sub to NameIdentifier.
                            var claims = new List<Claim>();
                            if (!string.IsNullOrEmpty(email))
                            {
                                claims.Add(new Claim(ClaimTypes.Email, email));
                            }
                            if (!string.IsNullOrEmpty(name))
                            {
                                claims.Add(new Claim(ClaimTypes.Name, name));
                            }
                            if (!string.IsNullOrEmpty(sub))
                            {
                                claims.Add(new Claim(ClaimTypes.NameIdentifier, sub));
                            }

                            // Giving an authentication type makes the new identity report
                            // IsAuthenticated as true to later middleware and endpoints.
                            var identity = new ClaimsIdentity(claims, authenticationType: "JwtCookie");
                            context.User = new ClaimsPrincipal(identity);

                            logger.LogWarning("WEBAUTH JWT: Injected ClaimsPrincipal from JWT cookie. user={username}, ip={ipAddress}, method={method}, path={path}", username, ipAddress, method, path);
                        }
                    }
                }
                // This is reached for a missing, malformed or invalid cookie as well as for a
                // valid token without name, email or sub.
                if (string.IsNullOrEmpty(username))
                {
                    logger.LogWarning("WEBAUTH JWT not authenticated and no valid user found {ipAddress} {method} {path}", ipAddress, method, path);
                    Redirect(context);
                    return;
                }
            }

            // Additional validation using ConnectionId cookie and infinityApiService
            var connectionId = context.Request.Cookies["Infinity.Dashboard.ConnectionId"];
            // A known connection id only affects which message is logged; without one the request
            // still continues.
            var authenticated = false;
            if (!string.IsNullOrEmpty(connectionId) && infinityApiService.clients.TryGetValue(connectionId, out var client) && client != null)
            {
                authenticated = true;
            }

            if (!authenticated)
            {
                logger.LogDebug("WEBAUTH JWT validated by standard authentication for {ipAddress} {method} {path}", ipAddress, method, path);
            }

            // Check that a user identity is present
            if (string.IsNullOrEmpty(username))
            {
                // Only an authenticated principal with none of the identifying claims gets here,
                // because the unauthenticated branch has already redirected when it found no user.
                logger.LogWarning("WEBAUTH JWT missing user identity claim for {ipAddress} {method} {path}", ipAddress, method, path);
                Redirect(context);
                return;
            }

            // If all validations pass, move to the next request delegate
            await _next(context);
        }

        /// <summary>
        /// Ends the response without calling the next delegate. The full path is escaped, so
        /// "/dashboard/x" becomes "%2Fdashboard%2Fx", and the Location is
        /// "./login?returnUrl=.%2Fdashboard%2Fx". Paths ending in /negotiate or /test get a bare
        /// 401 with no Location.
        /// </summary>
        private static void Redirect(HttpContext context)
        {
            var uri = context.Request.PathBase + context.Request.Path;
            var escapedUri = Uri.EscapeDataString(uri);
            if (escapedUri.EndsWith("%2Fnegotiate") || escapedUri.EndsWith("%2Ftest"))
            {
                context.Response.StatusCode = 401;
                return;
            }
            else
            {
                context.Response.StatusCode = 302;
            }
            context.Response.Headers.Location = "./login?returnUrl=." + escapedUri;
        }
    }
}
