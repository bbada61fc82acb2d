// Plain stand-in for an Auth0-style identity provider (OAuth 2.0 / OpenID Connect sign-in service), a host that can't
// be had here. Over HTTPS on loopback, with a self-signed certificate it makes once and keeps (its PEM is what a client
// is told to trust), it serves /authorize (signs in the user named on its command line, or one typed into its form, and
// redirects back with a code), /oauth/token (an RS256 access token and ID token for that code), /userinfo,
// /.well-known/openid-configuration and its key set. It presents itself as the Auth0 tenant --tenant: its access
// tokens carry https://{tenant}/userinfo as their second audience, as Auth0's tokens do.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Infinity.Stubs;

public static class IdentityProvider
{
	private record Grant(string Email, string ClientId, string RedirectUri, string Audience, string Scope, string? Nonce, DateTime Expires);

	public static async Task RunAsync(Options options, CancellationToken stop)
	{
		int port = options.Get("port", 5443);
		string issuer = $"https://127.0.0.1:{port}/";
		string clientId = options.Get("client-id", "infinity");
		string clientSecret = options.Get("client-secret", "infinity-secret");
		string tenant = options.Get("tenant", "infinity-stub.auth0.com");
		string? email = options.Get("email");
		int lifetime = options.Get("expiry", 3600);
		var certificate = Certificate(options.Get("dir", Path.Combine(Path.GetTempPath(), "infinity-idp")));
		using var key = certificate.GetRSAPrivateKey()!;
		string keyId = certificate.Thumbprint;
		var grants = new ConcurrentDictionary<string, Grant>();

		var builder = WebApplication.CreateSlimBuilder();
		builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		var app = builder.Build();

		app.Use(async (context, next) =>
		{
			await next(context);
			Console.WriteLine($"{DateTime.UtcNow:O} {context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
		});

		app.MapGet("/.well-known/openid-configuration", () => Json(new JsonObject
		{
			["issuer"] = issuer,
			["authorization_endpoint"] = issuer + "authorize",
			["token_endpoint"] = issuer + "oauth/token",
			["userinfo_endpoint"] = issuer + "userinfo",
			["jwks_uri"] = issuer + ".well-known/jwks.json",
			["response_types_supported"] = new JsonArray("code"),
			["subject_types_supported"] = new JsonArray("public"),
			["id_token_signing_alg_values_supported"] = new JsonArray("RS256"),
			["scopes_supported"] = new JsonArray("openid", "profile", "email"),
			["token_endpoint_auth_methods_supported"] = new JsonArray("client_secret_post"),
			["claims_supported"] = new JsonArray("aud", "email", "exp", "iat", "iss", "name", "sub"),
		}));
		app.MapGet("/.well-known/jwks.json", () =>
		{
			var parameters = key.ExportParameters(false);
			return Json(new JsonObject
			{
				["keys"] = new JsonArray(new JsonObject
				{
					["kty"] = "RSA", ["use"] = "sig", ["alg"] = "RS256", ["kid"] = keyId,
					["n"] = Base64Url(parameters.Modulus!), ["e"] = Base64Url(parameters.Exponent!),
					["x5t"] = Base64Url(certificate.GetCertHash()), ["x5c"] = new JsonArray(Convert.ToBase64String(certificate.RawData)),
				}),
			});
		});
		app.MapGet("/authorize", (HttpRequest request) =>
		{
			var query = request.Query;
			string redirectUri = query["redirect_uri"].ToString();
			if (query["client_id"] != clientId || query["response_type"] != "code" || !Uri.TryCreate(redirectUri, UriKind.Absolute, out _))
			{
				return Results.BadRequest("unknown client_id, response_type other than code, or no absolute redirect_uri");
			}

			string? user = query["email"].FirstOrDefault() ?? email;
			if (string.IsNullOrEmpty(user))
			{
				// No user named on the command line: ask for one.
				string fields = string.Concat(query.Select(q => $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(q.Key)}\" value=\"{WebUtility.HtmlEncode(q.Value.ToString())}\">"));
				return Results.Content($"<!DOCTYPE html><html><body><h1>Sign in (identity provider stand-in)</h1><form method=\"get\" action=\"authorize\">{fields}<label>Email <input name=\"email\" type=\"email\" required></label> <button type=\"submit\">Sign in</button></form></body></html>", "text/html");
			}

			string code = Base64Url(RandomNumberGenerator.GetBytes(24));
			grants[code] = new Grant(user, clientId, redirectUri, query["audience"].ToString(), query["scope"].ToString(), query["nonce"].FirstOrDefault(), DateTime.UtcNow.AddMinutes(5));
			string state = query["state"].FirstOrDefault() is { } s ? "&state=" + Uri.EscapeDataString(s) : "";
			return Results.Redirect($"{redirectUri}{(redirectUri.Contains('?') ? '&' : '?')}code={code}{state}");
		});
		app.MapPost("/oauth/token", async (HttpRequest request) =>
		{
			var form = await request.ReadFormAsync();
			if (form["grant_type"] != "authorization_code")
			{
				return Json(new JsonObject { ["error"] = "unsupported_grant_type" }, 400);
			}

			if (form["client_id"] != clientId || form["client_secret"] != clientSecret)
			{
				return Json(new JsonObject { ["error"] = "invalid_client" }, 401);
			}

			if (!grants.TryRemove(form["code"].ToString(), out var grant) || grant.Expires < DateTime.UtcNow || grant.RedirectUri != form["redirect_uri"])
			{
				return Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "unknown, used or expired code, or another redirect_uri" }, 400);
			}

			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			string subject = "auth0|" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(grant.Email)))[..24];
			var audiences = new JsonArray(string.IsNullOrEmpty(grant.Audience) ? [] : [grant.Audience]);
			audiences.Add($"https://{tenant}/userinfo");
			var access = new JsonObject
			{
				["iss"] = issuer, ["sub"] = subject, ["aud"] = audiences, ["iat"] = now, ["exp"] = now + lifetime,
				["azp"] = grant.ClientId, ["scope"] = grant.Scope, ["email"] = grant.Email,
			};
			var id = new JsonObject
			{
				["iss"] = issuer, ["sub"] = subject, ["aud"] = grant.ClientId, ["iat"] = now, ["exp"] = now + lifetime,
				["email"] = grant.Email, ["email_verified"] = true, ["name"] = grant.Email, ["nonce"] = grant.Nonce,
			};
			Console.WriteLine($"{DateTime.UtcNow:O} token for {grant.Email}, audience {audiences.ToJsonString()}");
			return Json(new JsonObject
			{
				["access_token"] = Sign(access, key, keyId), ["id_token"] = Sign(id, key, keyId),
				["token_type"] = "Bearer", ["expires_in"] = lifetime, ["scope"] = grant.Scope,
			});
		});
		app.MapGet("/userinfo", (HttpRequest request) =>
		{
			string bearer = request.Headers.Authorization.ToString();
			var claims = bearer.StartsWith("Bearer ", StringComparison.Ordinal) ? Verify(bearer[7..], key) : null;
			if (claims == null || claims["exp"]!.GetValue<long>() < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
			{
				return Results.Unauthorized();
			}

			return Json(new JsonObject { ["sub"] = claims["sub"]?.DeepClone(), ["email"] = claims["email"]?.DeepClone(), ["email_verified"] = true, ["name"] = claims["email"]?.DeepClone() });
		});

		await app.StartAsync(stop);
		Console.WriteLine($"Identity provider stand-in at {issuer} (tenant {tenant}, client {clientId}), signing in {email ?? "the user typed into its form"}");
		await Task.Delay(Timeout.Infinite, stop).ContinueWith(_ => { });
		await app.StopAsync();
	}

	/// <summary>The self-signed certificate for 127.0.0.1 and localhost, made on the first start and kept in dir (idp.pfx; idp.pem to trust).</summary>
	private static X509Certificate2 Certificate(string dir)
	{
		string pfx = Path.Combine(dir, "idp.pfx");
		if (!File.Exists(pfx))
		{
			Directory.CreateDirectory(dir);
			using var rsa = RSA.Create(2048);
			var request = new CertificateRequest("CN=Infinity identity provider stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			var names = new SubjectAlternativeNameBuilder();
			names.AddDnsName("localhost");
			names.AddIpAddress(IPAddress.Loopback);
			request.CertificateExtensions.Add(names.Build());
			request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
			request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
			request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
			using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
			File.WriteAllBytes(pfx, made.Export(X509ContentType.Pfx));
			File.WriteAllText(Path.Combine(dir, "idp.pem"), made.ExportCertificatePem() + "\n");
		}

		Console.WriteLine($"certificate {Path.Combine(dir, "idp.pem")}");
		return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
	}

	private static string Sign(JsonObject payload, RSA key, string keyId)
	{
		string header = Base64Url(Encoding.UTF8.GetBytes(new JsonObject { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = keyId }.ToJsonString()));
		string body = Base64Url(Encoding.UTF8.GetBytes(payload.ToJsonString()));
		byte[] signature = key.SignData(Encoding.ASCII.GetBytes($"{header}.{body}"), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		return $"{header}.{body}.{Base64Url(signature)}";
	}

	/// <summary>The payload of a token this provider signed, or null.</summary>
	private static JsonObject? Verify(string token, RSA key)
	{
		var parts = token.Split('.');
		try
		{
			return parts.Length == 3 && key.VerifyData(Encoding.ASCII.GetBytes($"{parts[0]}.{parts[1]}"), FromBase64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				? JsonNode.Parse(FromBase64Url(parts[1])) as JsonObject
				: null;
		}
		catch (FormatException)
		{
			return null;
		}
	}

	private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

	private static byte[] FromBase64Url(string text)
	{
		string base64 = text.Replace('-', '+').Replace('_', '/');
		return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
	}

	private static IResult Json(JsonNode node, int status = 200) => Results.Text(node.ToJsonString(), "application/json", statusCode: status);
}
