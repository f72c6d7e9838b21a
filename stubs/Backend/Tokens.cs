// Stand-in backend: issues and checks the JWTs of the web app. The claims id, residenceId,
// residenceName and username are AES-encrypted with the web app's AuthConfig:AesSecret, as
// AuthenticationController.Decrypt reads them; the role is plain.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using SOLRITRA.Web;

namespace SOLRITRA.Backend
{
    public class Tokens
    {
        public const string RoleClaim = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";

        private readonly string aesSecret;
        private readonly SymmetricSecurityKey signingKey;
        private readonly JwtSecurityTokenHandler handler = new() { MapInboundClaims = false };

        public Tokens(IConfiguration configuration)
        {
            aesSecret = configuration["AesSecret"];
            signingKey = new SymmetricSecurityKey(SHA256.HashData(Encoding.UTF8.GetBytes(configuration["SigningKey"])));
        }

        public string AccessToken(UserRequest user)
        {
            AccountRoleModel role = user.Role.Where(r => r != AccountRoleModel.Arnull).DefaultIfEmpty().Min();
            return Write(TimeSpan.FromHours(1), new JwtPayload
            {
                { "id", Encrypt(aesSecret, user.UserId) },
                { "residenceId", Encrypt(aesSecret, user.ResidenceId) },
                { "residenceName", Encrypt(aesSecret, user.ResidenceName) },
                { "username", Encrypt(aesSecret, user.Email) },
                { RoleClaim, role.ToString() }
            });
        }

        public string ResetToken(string userId, TimeSpan lifetime)
        {
            return Write(lifetime, new JwtPayload { { "id", Encrypt(aesSecret, userId) } });
        }

        /// <summary>
        /// The user id of a token signed here and not expired; null for any other text.
        /// </summary>
        public string UserIdOf(string token)
        {
            try
            {
                ClaimsPrincipal principal = handler.ValidateToken(token, new TokenValidationParameters
                {
                    IssuerSigningKey = signingKey,
                    ValidateIssuer = false,
                    ValidateAudience = false
                }, out _);
                return Decrypt(aesSecret, principal.FindFirst("id").Value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string Write(TimeSpan lifetime, JwtPayload payload)
        {
            payload.Add("exp", DateTimeOffset.UtcNow.Add(lifetime).ToUnixTimeSeconds());
            var header = new JwtHeader(new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256));
            return handler.WriteToken(new JwtSecurityToken(header, payload));
        }

        private static byte[] Key(string secret)
        {
            return Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(secret)).Substring(0, 32));
        }

        /// <summary>
        /// Base64 of "Base64(AES-256-CBC ciphertext)::IV text", the IV text being 16 ASCII letters.
        /// </summary>
        public static string Encrypt(string secret, string plainText)
        {
            string ivText = new string(Enumerable.Range(0, 16).Select(_ => (char)('a' + RandomNumberGenerator.GetInt32(26))).ToArray());
            using Aes aes = Aes.Create();
            aes.Key = Key(secret);
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), Encoding.UTF8.GetBytes(ivText));
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToBase64String(cipher) + "::" + ivText));
        }

        private static string Decrypt(string secret, string value)
        {
            string[] parts = Encoding.UTF8.GetString(Convert.FromBase64String(value)).Split("::");
            using Aes aes = Aes.Create();
            aes.Key = Key(secret);
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(parts[0]), Encoding.UTF8.GetBytes(parts[1])));
        }
    }
}
