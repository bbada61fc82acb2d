/*
 * Issues and checks HMAC-SHA256 signed tokens whose symmetric key is the UTF-8 bytes of a secret
 * string. GenerateJwtToken uses whatever issuer and audience the caller passes, while
 * DecodeJwtToken accepts only its fixed issuer and audience, so a generated token validates only
 * when those values match and the same secret is used.
 */
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;


namespace Infinity.Server
{
    public class Jwt
    {
        public static JwtSecurityToken? DecodeJwtToken(string token, string secretKey)
        {
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(secretKey));
            var tokenHandler = new JwtSecurityTokenHandler();

            try
            {
                // Lifetime checking is not switched off, so under the library defaults an expired
                // token also fails and lands in the catch.
                tokenHandler.ValidateToken(token, new TokenValidationParameters
                {
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = key,
                    ValidateIssuer = true,
                    ValidIssuers = new[] { "https://auth.example" },
                    ValidateAudience = true,
                    ValidAudiences = new[] { "https://portal.auth.example" }
                }, out SecurityToken validatedToken);

                // The cast relies on this handler producing JwtSecurityToken instances.
                return (JwtSecurityToken)validatedToken;
            }
            catch (Exception ex)
            {
                // Handle token decoding and validation errors
                Console.WriteLine($"Error decoding JWT token: {ex.Message}");
                // Every failure returns null, whether it is a bad signature, a wrong issuer or
                // audience, expiry or malformed input, so callers cannot tell the causes apart.
                return null;
            }
        }

        public static string? GenerateJwtToken(string secretKey, string issuer, string audience, TimeSpan tokenExpiry, string userId)
        {
            // A null or empty userId yields null rather than a token with no subject.
            if(!string.IsNullOrEmpty(userId))
            {
                var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(secretKey));
                var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

                // The subject is the only custom claim; expiry is UtcNow plus tokenExpiry, so a
                // one-hour expiry makes the token expire one hour after it is issued.
                var claims = new Dictionary<string, object>
                {
                    { "sub", userId }
                };

                var tokenDescriptor = new SecurityTokenDescriptor
                {
                    Issuer = issuer,
                    Audience = audience,
                    Expires = DateTime.UtcNow.Add(tokenExpiry),
                    SigningCredentials = credentials,
                    Claims = claims
                };

                var tokenHandler = new JwtSecurityTokenHandler();
                var token = tokenHandler.CreateToken(tokenDescriptor);
                return tokenHandler.WriteToken(token);
            }
            return null;
        }



    }

}
