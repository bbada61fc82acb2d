/*
 * Carries the username and password entered at login as nullable strings.
 */
namespace Infinity.Client.Components.Security
{
    public class LoginEventArgs
    {
        public string? Username { get; set; }
        public string? Password { get; set; }
    }
}
