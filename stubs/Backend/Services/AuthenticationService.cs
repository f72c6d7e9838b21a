// Stand-in backend: sign-in, password reset, account activation and token refresh. The reset
// link and the activation code go to the log as the mail the real server would send.
using System.Security.Cryptography;
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class AuthenticationService : RpcAuthentication.RpcAuthenticationBase
    {
        private readonly Store store;
        private readonly Tokens tokens;
        private readonly string webAppUrl;

        public AuthenticationService(Store store, Tokens tokens, IConfiguration configuration)
        {
            this.store = store;
            this.tokens = tokens;
            webAppUrl = configuration["WebAppUrl"];
        }

        public override Task<AuthenticationResponse> Authenticate(AuthenticationRequest request, ServerCallContext context)
        {
            UserRequest user = UserByEmail(request.Email);
            if (user == null || !store.Passwords.TryGetValue(user.UserId, out string password) || password != request.Password)
            {
                return Task.FromResult(Failure("Invalid email or password."));
            }
            if (user.Status != StatusModel.Active)
            {
                return Task.FromResult(Failure("This account is not active."));
            }
            return Task.FromResult(Issue(user));
        }

        public override Task<AuthenticationResponse> ForgotPassword(ForgotPasswordRequest request, ServerCallContext context)
        {
            UserRequest user = UserByEmail(request.Email);
            if (user == null)
            {
                return Task.FromResult(Failure("No account has this email."));
            }
            string token = tokens.ResetToken(user.UserId, TimeSpan.FromMinutes(30));
            store.Mail(user.Email, $"Reset your password at {webAppUrl}/Authentication/ResetPassword?token={token}");
            return Task.FromResult(Success("Reset password link sent."));
        }

        public override Task<AuthenticationResponse> ResetPassword(ResetPasswordRequest request, ServerCallContext context)
        {
            if ((string)context.UserState["UserId"] != request.Id || store.Users.Find(request.Id) == null)
            {
                return Task.FromResult(Failure("This reset link is not for this account."));
            }
            store.Passwords[request.Id] = request.PasswordHash;
            return Task.FromResult(Success("Password changed. Sign in with the new password."));
        }

        public override Task<AuthenticationResponse> AccountActivate(AccountActivateRequest request, ServerCallContext context)
        {
            UserRequest user = UserByEmail(request.Email);
            if (user == null || !store.ActivationCodes.TryGetValue(user.UserId, out string code) || code != request.Otp)
            {
                return Task.FromResult(Failure("Invalid email or verification code."));
            }
            user.Status = StatusModel.Active;
            store.Users.Update(user);
            store.Passwords[user.UserId] = request.PasswordHash;
            store.ActivationCodes.TryRemove(user.UserId, out _);
            return Task.FromResult(Success("Account activated. Sign in with your password."));
        }

        /// <summary>
        /// New tokens for a valid refresh token.
        /// </summary>
        public override Task<AuthenticationResponse> RefreshToken(AuthenticationRequest request, ServerCallContext context)
        {
            UserRequest user = store.Users.Find(request.Id);
            if (user == null || !store.RefreshTokens.TryGetValue(user.UserId, out string refreshToken) || refreshToken != request.RefreshToken)
            {
                return Task.FromResult(Failure("Invalid refresh token."));
            }
            return Task.FromResult(Issue(user));
        }

        private UserRequest UserByEmail(string email)
        {
            return store.Users.Where(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        private AuthenticationResponse Issue(UserRequest user)
        {
            string refreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            store.RefreshTokens[user.UserId] = refreshToken;
            user.ResidenceName = store.Residences.Find(user.ResidenceId)?.ResidenceName ?? "";
            AuthenticationResponse reply = Success("Signed in.");
            reply.AccessToken = tokens.AccessToken(user);
            reply.RefreshToken = refreshToken;
            return reply;
        }

        private static AuthenticationResponse Success(string text)
        {
            return new AuthenticationResponse { Error = new ErrorModel { IsOk = true, Message = text }, Response = text };
        }

        private static AuthenticationResponse Failure(string text)
        {
            return new AuthenticationResponse { Error = new ErrorModel { IsOk = false, Code = 400, Message = text }, Response = text };
        }
    }
}
