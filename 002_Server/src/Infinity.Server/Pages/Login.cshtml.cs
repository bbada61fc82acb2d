/*
 * Handles a username-and-password login form and, on success, stores a signed JWT in a cookie and
 * redirects. OnGet clears that cookie and works out whether the view offers Auth0 and whether it
 * asks for a password. OnPostAsync checks input, finds the user, handles lockout, verifies the
 * salted hash, issues the token and redirects. Changes to failed-attempt counts and lockout flags
 * are saved by queuing update commands on the command pipeline, not by writing to data directly.
 * Loopback clients skip the lockout and password checks when AllowLocalBypass is set.
 */
using System.ComponentModel.DataAnnotations;
using Infinity.Server;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Infinity.Server.Services;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Shared;
using Infinity.Shared.Tools;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

public class LoginModel : PageModel 
{
    private DataService _dataService;
    private IConfiguration _configuration;
    private ILogger<LoginModel> _logger;
    private CommandPipelineService _commandPipelineService;

    public LoginModel(
        DataService dataService, 
        IConfiguration configuration, 
        ILogger<LoginModel> logger, 
        CommandPipelineService commandPipelineService)
    {
        _dataService = dataService;
        _configuration = configuration;
        _logger = logger;
        _commandPipelineService = commandPipelineService;
        // Input is created up front so the view can render before any form data is bound, and a
        // password is assumed required until a handler decides otherwise.
        Input = new InputModel();
        IsPasswordRequired = true;
    }

    public string? ErrorMessage { get; set; }

    public bool IsAuth0Enabled { get; private set; }

    [BindProperty]
    public InputModel? Input { get; set; }

    public bool IsPasswordRequired { get; private set; }

    public IActionResult OnGet()
    {
        // Deleting the token cookie on every GET means that opening the login page signs the
        // browser out.
        Response.Cookies.Delete("Infinity.Dashboard.jwtToken");
        var auth0Authority = _configuration["Auth0:Authority"];
        var auth0Audience = _configuration["Auth0:Audience"];
        var auth0ClientId = _configuration["Auth0:ClientId"];
        // Auth0 counts as enabled only when all three settings are non-blank, so one missing value
        // turns it off.
        IsAuth0Enabled = !string.IsNullOrWhiteSpace(auth0Authority)
                && !string.IsNullOrWhiteSpace(auth0Audience)
                && !string.IsNullOrWhiteSpace(auth0ClientId);
        var allowLocalBypass = _configuration.GetValue<bool>("AllowLocalBypass");
        var remoteIp = HttpContext.Connection.RemoteIpAddress;
        var isLocalUser = remoteIp != null && System.Net.IPAddress.IsLoopback(remoteIp);
        IsPasswordRequired = !(allowLocalBypass && isLocalUser);
        return Page();
    }

    public IActionResult OnPostAsync()
    {
        var allowLocalBypass = _configuration.GetValue<bool>("AllowLocalBypass");
        var remoteIp = HttpContext.Connection.RemoteIpAddress;
        var isLocalUser = remoteIp != null && System.Net.IPAddress.IsLoopback(remoteIp);
        // This is worked out again here because the page model is created per request, so the
        // value from OnGet is not kept.
        IsPasswordRequired = !(allowLocalBypass && isLocalUser);

        // Under the bypass an empty password gets past this check, and the user is then identified
        // by username alone.
        if (!ModelState.IsValid || Input == null || (IsPasswordRequired && string.IsNullOrEmpty(Input.Password)))
        {
            ErrorMessage = "Invalid login attempt.";
            LogInvalidLoginAttempt();
            return Page();
        }
        
        // For an unknown user no ErrorMessage is set, so the page renders again without a message.
        User user = _dataService.Data.Users.GetUserByUsername(Input.Username);
        if (user == null)
        {
            LogUserNotFound();
            return Page();
        }

        var bypassLogin = allowLocalBypass && isLocalUser;
        
        if (user.IsLockedOut && !bypassLogin)
        {
            // Even when the lock has expired and the user is unlocked, the page is returned, so
            // the user must submit again.
            ProcessLockedOutUser(user);
            return Page();
        }
        
        // CredentialsAreValid runs before the bypass flag is tested, so a wrong password counts as
        // a failed attempt even for bypassed users.
        if (!CredentialsAreValid(user) && !bypassLogin)
        {
            ErrorMessage = "Invalid login attempt.";
            LogInvalidCredentials();
            return Page();
        }
        
        // This is skipped whenever AllowLocalBypass is on, even for remote clients; after a
        // password match the stats were already reset, so this queues a second update.
        if (!string.IsNullOrEmpty(user.Password) && !allowLocalBypass)
        {
            ResetUserLoginStats(user);
        }
        
        var jwtToken = GenerateJwtToken();
        if (string.IsNullOrEmpty(jwtToken))
        {
            LogTokenIssue();
            return Page();
        }
        
        SetJwtCookie(jwtToken);
        _logger.LogInformation("WEBAUTH Login \"{Username}\" success (local bypass: {Bypass})", 
            Input.Username, bypassLogin);
        // The redirect target comes from the returnUrl query value.
        return this.RedirectToRequestedPage;
    }

    private void ProcessLockedOutUser(User user)
    {
        if (UserCanBeUnlocked(user))
        {
            UnlockUser(user);
            return;
        }
        ErrorMessage = "User locked out.";
        IncrementLoginAttempt(user);
        LogLockedOutUser();
    }

    /// <summary>
    /// A lock expires once the last failure is older than the login token timeout; with a 30-minute
    /// timeout, a failure 31 minutes ago unlocks the user.
    /// </summary>
    private static bool UserCanBeUnlocked(User user)
    {
        if (!user.LastFailedLoginAttempt.HasValue)
        {
            return false;
        }
        var timeDifference = DateTime.Now.Subtract(user.LastFailedLoginAttempt.Value);
        return timeDifference > TimeSpan.FromMinutes(ApplicationConstants.GetLoginTokenTimeout());
    }
    
    private void UnlockUser(User user)
    {
        user.LoginAttempts = 0;
        user.IsLockedOut = false;
        UpdateUser(user);
    }
    
    private void IncrementLoginAttempt(User user)
    {
        user.LoginAttempts++;
        user.LastFailedLoginAttempt = DateTime.Now;
        // Counts go 1 and 2 without a lock; the third failure makes 3 > 2 and locks the user.
        if (user.LoginAttempts > 2)
        {
            user.IsLockedOut = true;
        }
        UpdateUser(user);
    }

    private bool CredentialsAreValid(User user)
    {
        // An empty stored password never matches, so such users can sign in only through the
        // bypass.
        if (string.IsNullOrEmpty(user.Password) || string.IsNullOrEmpty(Input!.Password))
        {
            return false;
        }
        // The entered password is hashed with the user's stored salt and compared with the stored
        // hash.
        var hashedPassword = PasswordHashing.Hash(Input.Password, user.Salt);
        if (hashedPassword != user.Password)
        {
            IncrementLoginAttempt(user);
            return false;
        }
        ResetUserLoginStats(user);
        return true;
    }

    private void ResetUserLoginStats(User user)
    {
        user.IsLockedOut = false;
        user.LoginAttempts = 0;
        UpdateUser(user);
    }

    private void UpdateUser(User user)
    {
        // The update goes into the command pipeline with this page passed along, not saved inline.
        _commandPipelineService.EnqueueCommand(
            ApiCommandHelpers.Update(
                ApiCommandHelpers.User(ApiCommand.Create(), user.Id), user), this);
    }

    private string GenerateJwtToken()
    {
        var secret = _configuration.GetValue<string>("Secrets:Login")!;
        var issuer = "https://auth.example";
        var audience = "https://portal.auth.example";
        // The token lifetime uses the same timeout as the lockout window, and the entered username
        // becomes the token's user.
        var tokenTimeout = TimeSpan.FromMinutes(ApplicationConstants.GetLoginTokenTimeout());
        return Jwt.GenerateJwtToken(secret, issuer, audience, tokenTimeout, Input!.Username);
    }

    private void SetJwtCookie(string jwtToken)
    {
        // HttpOnly keeps page scripts from reading the token, and Lax allows it on top-level
        // navigation.
        Response.Cookies.Append("Infinity.Dashboard.jwtToken", jwtToken, 
            new CookieOptions { HttpOnly = true, Secure = false, SameSite = SameSiteMode.Lax });
    }
    
    private IActionResult RedirectToRequestedPage
    {
        get
        {
            var redirectUrl = (string?)Request.Query["returnUrl"];
            // The local check runs on the URL with leading dots removed. "../admin" becomes
            // "/admin", passes, and the original "../admin" is used. An absolute external URL
            // fails and falls back to "./".
            return Redirect(string.IsNullOrEmpty(redirectUrl) || !Url.IsLocalUrl(redirectUrl.TrimStart('.')) ? "./" : redirectUrl);
        }
    }

    private void LogInvalidLoginAttempt()
    {
        _logger.LogInformation("WEBAUTH Login invalid");
    }

    private void LogUserNotFound()
    {
        _logger.LogInformation("WEBAUTH Login \"{Username}\" user not found", Input!.Username);
    }

    private void LogLockedOutUser()
    {
        _logger.LogInformation("WEBAUTH Login \"{Username}\" is locked out", Input!.Username);
    }

    private void LogInvalidCredentials()
    {
        _logger.LogInformation("WEBAUTH Login \"{Username}\" wrong password", Input!.Username);
    }

    private void LogTokenIssue()
    {
        _logger.LogInformation("WEBAUTH Login \"{Username}\" no token", Input!.Username);
    }

    /// <summary>
    /// Username is required for ModelState to be valid, while Password is optional so that bypassed
    /// local users can submit without one.
    /// </summary>
    public class InputModel
    {
        [Required]
        public string Username { get; set; } = null!; 

        [DataType(DataType.Password)]
        public string? Password { get; set; }
    }
}
