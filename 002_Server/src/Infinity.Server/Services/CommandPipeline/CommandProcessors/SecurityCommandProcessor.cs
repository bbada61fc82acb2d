/*
 * Handles security commands. LOGIN turns a JWT into a known user and binds that user to the
 * current connection's InfinityApiService; LOGOUT clears that binding. During login, the token's
 * unverified payload decides the path. Tokens that mention auth0.com are validated against signing
 * keys from the configured authority's OpenID configuration. All other tokens are decoded with the
 * configured login secret. A username is then taken from the claims, and the matching user is sent
 * back to the command's origin. Every failure is recorded as an error on the command.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Infinity.Server.Services.InfinityApi;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

public class SecurityCommandProcessor(DataService dataService, IServiceProvider provider, IConfiguration configuration) : ICommandProcessor
{
    private DataService _dataService = dataService;
    private IServiceProvider _provider = provider;
    private readonly IConfiguration _configuration = configuration;

    [Ignore] public CommandStrings CommandString => CommandStrings.Security;

    /// <summary>
    /// Dispatches on command.Id. A null, empty or unrecognized id does nothing and adds no error.
    /// </summary>
    public async Task ProcessCommandAsync(ICommand command)
    {
        string? id = command.Id;
        if (!string.IsNullOrEmpty(id))
        {
            switch (id)
            {
                case "LOGIN":
                    await PerformLogin(command);
                    break;
                case "LOGOUT":
                    PerformLogout();
                    break;
            }
        }
    }

    /// <summary>
    /// Only clears the service's user. The ConnectionId stored on the user object during login is
    /// left as it was.
    /// </summary>
    private void PerformLogout()
    {
        InfinityApiService service = _provider.GetRequiredService<InfinityApiService>();
        service.User = null;
    }

    private async Task PerformLogin(ICommand command)
    {
        string? token = command.GetParameter<string>("jwt");
        if (string.IsNullOrWhiteSpace(token))
        {
            command.AddError("No JWT token provided");
            return;
        }

        // Check token format and try appropriate validation
        ClaimsPrincipal? principal = null;
        
        // The payload read here is unverified. It only picks which validation path runs, and the
        // signature is checked afterwards.
        if (IsAuth0Token(token!))
        {
            // Log the token payload
            string[] auth0Parts = token!.Split('.');
            // IsAuth0Token has already confirmed three dot-separated parts, so index 1 exists.
            string auth0Payload = Encoding.UTF8.GetString(Convert.FromBase64String(PadBase64(auth0Parts[1])));
            Console.WriteLine("Token payload:");
            Console.WriteLine(auth0Payload);
            
            // Auth0 token - validate using Auth0 public key
            principal = await ValidateAuth0Token(token!);
        }
        else
        {
            // Internal JWT token
            var secretValue = _configuration.GetValue<string>("Secrets:Login");
            // A null result leaves principal null, so the shared "could not be decoded" error
            // below is reported.
            var jwt = Jwt.DecodeJwtToken(token!, secretValue);
            if (jwt != null)
            {
                var internalIdentity = new ClaimsIdentity(jwt.Claims, "InternalJWT");
                principal = new ClaimsPrincipal(internalIdentity);
            }
        }

        if (principal == null)
        {
            command.AddError("JWT token could not be decoded");
            return;
        }

        // Extract user identifier (email for Auth0, sub/nameidentifier for internal)
        string? username = principal.FindFirst(ClaimTypes.Email)?.Value
                        ?? principal.FindFirst("email")?.Value
                        ?? principal.FindFirst(ClaimTypes.NameIdentifier)?.Value 
                        ?? principal.FindFirst("sub")?.Value;

        // Claims are tried in this order: standard email, raw "email", name identifier, then
        // "sub". The userinfo lookup runs only when a value exists without an "@". A null username
        // skips it, because null?.Contains yields null rather than false.
        if (IsAuth0Token(token!) && username?.Contains("@") == false)
        {
            // Try to get email from Auth0 /userinfo endpoint
            string? emailFromInfo = await GetEmailFromAuth0UserInfo(token!);
            if (!string.IsNullOrEmpty(emailFromInfo))
            {
                username = emailFromInfo;
            }
        }

        if (string.IsNullOrEmpty(username))
        {
            command.AddError("No valid user identity found in token");
            return;
        }

        // Lookup uses whatever identifier won above: an email, or a subject id when no email was
        // found.
        User? user = _dataService.Data.Users.GetUserByUsername(username);
        if (user != null)
        {
            InfinityApiService service = _provider.GetRequiredService<InfinityApiService>();
            service.User = user;
            user.ConnectionId = service.Context.ConnectionId;
            // Before replying, broadcast is suppressed and a data refresh is requested. User
            // fields are copied into the command by To, USERID is added, and the reply is
            // addressed to the command's origin.
            command.SupressBroadcast = true;
            command.RequiresDataRefresh = true;
            user.To(command);
            command.Parameters.Add("USERID", user.Id);
            await service.ReplyAsync(command, command.Origin);
        }
        else
        {
            command.AddError($"User '{username}' couldn't be found");
        }
    }

    /// <summary>
    /// Any network, HTTP status or JSON failure yields null, so login keeps the claim-derived
    /// username. Values deserialize as JsonElement, so ToString returns the text of a string
    /// element.
    /// </summary>
    private async Task<string?> GetEmailFromAuth0UserInfo(string accessToken)
    {
        try
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = 
                new AuthenticationHeaderValue("Bearer", accessToken);
                
            var response = await client.GetAsync("https://login.identity.example/userinfo");
            if (!response.IsSuccessStatusCode)
                return null;
                
            var content = await response.Content.ReadAsStringAsync();
            var userInfo = JsonSerializer.Deserialize<Dictionary<string, object>>(content);
            
            return userInfo?.TryGetValue("email", out var email) == true ? email?.ToString() : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Requires exactly three segments. Invalid base64 in the middle segment throws
    /// FormatException, which is not caught here.
    /// </summary>
    internal bool IsAuth0Token(string token)
    {
        var parts = token.Split('.');
        if (parts.Length != 3) return false;
        
        var payload = Encoding.UTF8.GetString(
            Convert.FromBase64String(PadBase64(parts[1])));
        
        return payload.Contains("auth0.com");
    }

    /// <summary>
    /// Converts base64url to standard base64 and restores padding. For example, length 6 gives (4 -
    /// 2) % 4 = 2 '=' characters. Length 8 gives (4 - 0) % 4 = 0, which is why the outer % 4 is
    /// needed.
    /// </summary>
    private static string PadBase64(string base64)
    {
        base64 = base64.Replace('-', '+').Replace('_', '/');
        return base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
    }

    internal async Task<ClaimsPrincipal?> ValidateAuth0Token(string token)
    {
        var authority = _configuration["Auth0:Authority"];
        var audience = _configuration["Auth0:Audience"];

        // The authority is concatenated directly with ".well-known", so it must end in "/". The
        // same applies to the "userinfo" audience built below.
        var configurationManager = new ConfigurationManager<OpenIdConnectConfiguration>(
            $"{authority}.well-known/openid-configuration",
            new OpenIdConnectConfigurationRetriever());

        // This fetch sits outside the try block, so retrieval failures propagate to the caller
        // instead of returning null.
        var config = await configurationManager.GetConfigurationAsync(CancellationToken.None);
        
        var tokenHandler = new JwtSecurityTokenHandler();
        
        var validationParameters = new TokenValidationParameters
        {
            ValidIssuer = authority,
            ValidAudiences = [audience, authority+"userinfo"],
            IssuerSigningKeys = config.SigningKeys,
            ValidateIssuer = true,
            ValidateAudience = true,
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            ClockSkew = TimeSpan.FromSeconds(60)
        };

        try
        {
            // Tokens pass for either the configured audience or authority + "userinfo". Expiry is
            // checked with 60 seconds of clock skew.
            return tokenHandler.ValidateToken(token, validationParameters, out _);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Auth0 token validation failed: {e.Message}");
            return null;
        }
    }
}
