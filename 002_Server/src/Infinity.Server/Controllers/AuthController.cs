/*
 * Runs the browser side of an OAuth 2.0 authorization code login against the authority named in
 * configuration. Login stores a random state value in a cookie and redirects to the authorize
 * endpoint. Callback checks that state and exchanges the code for tokens using the client secret.
 * It keeps only the access token, in an HttpOnly cookie, and then sends the browser to the
 * dashboard's index page.
 */
using Microsoft.AspNetCore.Mvc;
using System.Security.Cryptography;

namespace Infinity.Server.Controllers;

[Route("auth")]
public class AuthController(IConfiguration configuration) : Controller
{
    private IConfiguration _configuration = configuration;

    [HttpGet("login")]
    public IActionResult Login()
    {
        var authority = _configuration["Auth0:Authority"];
        var clientId = _configuration["Auth0:ClientId"];
        var audience = _configuration["Auth0:Audience"];
        var redirectUri = _configuration["Auth0:RedirectUri"];

        // All four settings are needed to build the authorize URL; if any is empty the action
        // returns 400 before a state cookie is set.
        if (string.IsNullOrEmpty(authority) || string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(audience) || string.IsNullOrEmpty(redirectUri))
        {
            return BadRequest("Auth0 settings are missing.");
        }

        // 32 random bytes become a 64-character hex string, so the value needs no URL escaping.
        var state = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        Response.Cookies.Append("Infinity.Auth.state", state, new CookieOptions
        {
            HttpOnly = true,
            SameSite = SameSiteMode.Lax,
            Secure = HttpContext.Request.IsHttps
        });

        // The authority is joined without a separator, so it must end in a slash; the same holds
        // for the oauth/token path in Callback.
        var loginUrl = $"{authority}authorize?" +
                       $"client_id={clientId}&" +
                       $"response_type=code&" +
                       $"scope=openid profile email&" +
                       $"audience={Uri.EscapeDataString(audience)}&" +
                       $"redirect_uri={Uri.EscapeDataString(redirectUri)}&" +
                       $"state={state}";

        return Redirect(loginUrl);
    }

    [HttpGet("callback")]
    public async Task<IActionResult> Callback([FromQuery] string code)
    {
        if (string.IsNullOrEmpty(code))
        {
            return BadRequest("Missing authorization code");
        }

        var state = Request.Query["state"].ToString();
        var expectedState = Request.Cookies["Infinity.Auth.state"];
        // The state cookie is deleted before the comparison, so a given state value is good for
        // one callback only.
        Response.Cookies.Delete("Infinity.Auth.state");
        if (string.IsNullOrEmpty(state) || string.IsNullOrEmpty(expectedState) || state != expectedState)
        {
            return BadRequest("Invalid state");
        }

        var authority = _configuration["Auth0:Authority"];
        var clientId = _configuration["Auth0:ClientId"];
        var clientSecret = _configuration["Auth0:ClientSecret"];
        var redirectUri = _configuration["Auth0:RedirectUri"];

        var tokenUrl = authority + "oauth/token";

        using HttpClient httpClient = new HttpClient();
        var requestContent = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            {"grant_type", "authorization_code"},
            {"client_id", clientId!},
            {"client_secret", clientSecret!},
            {"code", code},
            {"redirect_uri", redirectUri!}
        });

        var response = await httpClient.PostAsync(tokenUrl, requestContent);

        // On a failed exchange the provider's error body goes to the console and the client sees
        // only a generic 500.
        if (!response.IsSuccessStatusCode)
        {
            var errorContent = await response.Content.ReadAsStringAsync();
            Console.WriteLine($"Auth0 token exchange failed: {errorContent}");
            return StatusCode(500, "Failed to get token");
        }

        var content = await response.Content.ReadAsStringAsync();
        var tokenData = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(content);

        var accessToken = tokenData.GetProperty("access_token").GetString();

        var isHttps = HttpContext.Request.IsHttps;
        Response.Cookies.Append("Infinity.Dashboard.jwtToken", accessToken!, new CookieOptions
        {
            HttpOnly = true,
            SameSite = SameSiteMode.Lax,
            Secure = isHttps
        });

        // The base path is the redirect URI's path up to '/auth'; e.g. '/app/auth/callback' gives
        // '/app', so the browser lands on '/app/index.html'.
        var redirect = new Uri(redirectUri!);
        string basePath = redirect.AbsolutePath.Substring(0, redirect.AbsolutePath.IndexOf("/auth"));

        return Redirect(basePath + "/index.html");
    }
}
