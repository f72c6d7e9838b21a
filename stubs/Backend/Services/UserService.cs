// Stand-in backend: the RpcUser service over the store. A new user is pending until it is
// activated with the code the stand-in "mails" (writes to its log).
using System.Security.Cryptography;
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class UserService : RpcUser.RpcUserBase
    {
        private readonly Store store;
        private readonly string webAppUrl;

        public UserService(Store store, IConfiguration configuration)
        {
            this.store = store;
            webAppUrl = configuration["WebAppUrl"];
        }

        public override Task<UserRequest> GetUserById(UserLookupModel request, ServerCallContext context)
        {
            UserRequest user = store.Users.Find(request.UserId);
            return Task.FromResult(user == null ? Replies.NotFound<UserRequest>("User") : Named(user));
        }

        public override Task<UserResponse> InsertUser(UserRequest request, ServerCallContext context)
        {
            if (EmailTaken(request.Email, null))
            {
                return Task.FromResult(Replies.Failed<UserResponse>(409, $"{request.Email} is already registered."));
            }
            request.Status = StatusModel.Pending;
            string userId = store.Users.Insert(request);
            string code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            store.ActivationCodes[userId] = code;
            store.Mail(request.Email, $"Your activation code is {code}. Activate your account at {webAppUrl}/Authentication/ActivateAccount");
            return Task.FromResult(Replies.Done<UserResponse>($"User {request.FirstName} {request.LastName} created; the activation code was mailed."));
        }

        public override Task<UserResponse> UpdateUser(UserRequest request, ServerCallContext context)
        {
            UserRequest stored = store.Users.Find(request.UserId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<UserResponse>("User"));
            }
            if (EmailTaken(request.Email, request.UserId))
            {
                return Task.FromResult(Replies.Failed<UserResponse>(409, $"{request.Email} is already registered."));
            }
            if (request.ProfilePicture.IsEmpty)
            {
                request.ProfilePicture = stored.ProfilePicture;
            }
            request.CreatedBy = stored.CreatedBy;
            request.RegisteredIP = stored.RegisteredIP;
            request.RegisteredHostName = stored.RegisteredHostName;
            store.Users.Update(request);
            return Task.FromResult(Replies.Done<UserResponse>($"User {request.FirstName} {request.LastName} updated."));
        }

        public override Task<UsersList> GetAllUsers(Empty request, ServerCallContext context)
        {
            return Task.FromResult(List(store.Users.All()));
        }

        public override Task<UsersList> GetAllResidentUsers(ResidenceUserLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(List(store.Users.Where(u => u.ResidenceId == request.ResidenceId)));
        }

        public override Task<UserResponse> DeleteUser(UserLookupModel request, ServerCallContext context)
        {
            if (!store.Users.Delete(request.UserId))
            {
                return Task.FromResult(Replies.NotFound<UserResponse>("User"));
            }
            store.Passwords.TryRemove(request.UserId, out _);
            store.ActivationCodes.TryRemove(request.UserId, out _);
            store.RefreshTokens.TryRemove(request.UserId, out _);
            return Task.FromResult(Replies.Done<UserResponse>("User deleted."));
        }

        private bool EmailTaken(string email, string exceptUserId)
        {
            return store.Users.Where(u => u.UserId != exceptUserId && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)).Count > 0;
        }

        private UsersList List(IEnumerable<UserRequest> users)
        {
            return new UsersList { Items = { users.Select(Named) } };
        }

        /// <summary>
        /// The user with the name of its residence.
        /// </summary>
        private UserRequest Named(UserRequest user)
        {
            user.ResidenceName = store.Residences.Find(user.ResidenceId)?.ResidenceName ?? "";
            return user;
        }
    }
}
