extern alias stubs;

using System.Security.Cryptography.X509Certificates;
using Infinity.Server.Controllers;
using Infinity.Server.Services;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Server.Services.CommandPipeline.CommandProcessors;
using Infinity.Server.Services.InfinityApi;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using stubs::Infinity.Stubs;

namespace Infinity.Tests.Auth;

/// <summary>Sign-in through the Auth0 settings: the server's AuthController and SecurityCommandProcessor against the identity provider stand-in.</summary>
public class AuthTests : IClassFixture<AuthTests.Provider>
{
	public class Provider : IDisposable
	{
		private readonly CancellationTokenSource stop = new();
		private readonly X509Certificate2 certificate;
		public readonly WebApplication App;

		public Provider()
		{
			int port = ServerTestBase.FreePort();
			string dir = Directory.CreateTempSubdirectory("infinity-idp").FullName;
			_ = IdentityProvider.RunAsync(Options.Parse(["--port", port.ToString(), "--dir", dir]), stop.Token);
			SpinWait.SpinUntil(() => File.Exists(Path.Combine(dir, "idp.pem")), 10000);
			Thread.Sleep(500);

			// What SSL_CERT_FILE does for the running server: trust the stand-in's self-signed certificate.
			certificate = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(dir, "idp.pem"));
			using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadWrite);
				store.Add(certificate);
			}

			App = Infinity.Server.Program.Build(["--DataPath", Directory.CreateTempSubdirectory("infinity-auth").FullName,
				"--Auth0:Authority", $"https://127.0.0.1:{port}/", "--Auth0:ClientId", "infinity", "--Auth0:ClientSecret", "infinity-secret",
				"--Auth0:Audience", "https://infinity.local/api", "--Auth0:RedirectUri", "http://127.0.0.1:5000/auth/callback"]);
			App.Services.GetRequiredService<DataService>().Data.Users.Add(new User { Id = "ops", Username = "ops@example.com" });
		}

		public void Dispose()
		{
			using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadWrite);
				store.Remove(certificate);
			}

			stop.Cancel();
		}
	}


	private readonly Provider provider;

	public AuthTests(Provider provider) => this.provider = provider;

	/// <summary>Follows /auth/login to the provider, signs in the email there as its form does, and hands the code and state to /auth/callback with the login's cookie, as the browser does.</summary>
	private async Task<string> SignIn(string email)
	{
		var login = new DefaultHttpContext();
		var authorize = Assert.IsType<RedirectResult>(new AuthController(provider.App.Configuration) { ControllerContext = new() { HttpContext = login } }.Login()).Url;
		using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
		var back = (await browser.GetAsync($"{authorize}&email={Uri.EscapeDataString(email)}")).Headers.Location!;
		var callback = new DefaultHttpContext();
		callback.Request.QueryString = new QueryString(back.Query);
		callback.Request.Headers.Cookie = login.Response.Headers.SetCookie.ToString().Split(';')[0];
		var auth = new AuthController(provider.App.Configuration) { ControllerContext = new() { HttpContext = callback } };
		Assert.Equal("/index.html", Assert.IsType<RedirectResult>(await auth.Callback(callback.Request.Query["code"]!)).Url);
		string cookie = auth.Response.Headers.SetCookie.Single(x => x!.StartsWith("Infinity.Dashboard.jwtToken="))!;
		return cookie.Split(';')[0]["Infinity.Dashboard.jwtToken=".Length..];
	}

	private async Task<ICommand> Login(string jwt)
	{
		provider.App.Services.GetRequiredService<InfinityApiService>().Context = new HubCaller("connection");
		var command = ApiCommandHelpers.Login(ApiCommandHelpers.Security(ApiCommand.Create())).AddParameter("jwt", jwt);
		await provider.App.Services.GetServices<ICommandProcessor>().OfType<SecurityCommandProcessor>().Single().ProcessCommandAsync(command);
		return command;
	}

	[Fact]
	public async Task ProviderSignInLogsInTheUserWithThatEmail()
	{
		var command = await Login(await SignIn("ops@example.com"));

		Assert.False(command.HasError);
		Assert.Equal("ops", command.GetParameter<string>("USERID"));
		Assert.Equal("ops", provider.App.Services.GetRequiredService<InfinityApiService>().User.Id);
	}

	[Fact]
	public async Task ProviderSignInOfAnEmailThatIsNoUserIsRefused()
	{
		var command = await Login(await SignIn("stranger@example.com"));

		Assert.Contains("User 'stranger@example.com' couldn't be found", command.GetParameter<string>(ApiCommand.ERROR_PARAMETER));
		Assert.Null(command.GetParameter<string>("USERID"));
	}

	[Fact]
	public void WithoutTheSettingsLoginDoesNotGoToAProvider()
	{
		var auth = new AuthController(new ConfigurationBuilder().Build());

		Assert.IsType<BadRequestObjectResult>(auth.Login());
	}
}
