// Stand-in backend: every call but sign-in, forgot-password, activation and refresh needs a
// Bearer token issued here; the caller's user id goes into the call's UserState.
using Grpc.Core;
using Grpc.Core.Interceptors;

namespace SOLRITRA.Backend
{
    public class AuthInterceptor : Interceptor
    {
        private static readonly HashSet<string> Anonymous = new()
        {
            "/solritra.RpcAuthentication/Authenticate",
            "/solritra.RpcAuthentication/ForgotPassword",
            "/solritra.RpcAuthentication/AccountActivate",
            "/solritra.RpcAuthentication/RefreshToken"
        };

        private readonly Tokens tokens;

        public AuthInterceptor(Tokens tokens)
        {
            this.tokens = tokens;
        }

        public override Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request, ServerCallContext context, UnaryServerMethod<TRequest, TResponse> continuation)
        {
            if (!Anonymous.Contains(context.Method))
            {
                string header = context.RequestHeaders.GetValue("authorization") ?? "";
                string userId = header.StartsWith("Bearer ") ? tokens.UserIdOf(header.Substring(7)) : null;
                if (userId == null)
                {
                    throw new RpcException(new Status(StatusCode.Unauthenticated, "Please sign in: the access token is missing, invalid or expired"));
                }
                context.UserState["UserId"] = userId;
            }
            return continuation(request, context);
        }
    }
}
