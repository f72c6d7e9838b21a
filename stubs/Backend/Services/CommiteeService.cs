// Stand-in backend: the RpcCommitee service over the store. A committee member is a user of
// the residence: the name given must be one of its users' (first and last name).
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class CommiteeService : RpcCommitee.RpcCommiteeBase
    {
        private readonly Store store;

        public CommiteeService(Store store)
        {
            this.store = store;
        }

        public override Task<CommiteeRequest> GetCommiteeById(CommiteeLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Commitees.Find(request.CommiteeId) ?? Replies.NotFound<CommiteeRequest>("Committee member"));
        }

        public override Task<CommiteeResponse> InsertCommitee(CommiteeRequest request, ServerCallContext context)
        {
            if (!IsResident(request))
            {
                return Task.FromResult(NotResident(request));
            }
            store.Commitees.Insert(request);
            return Task.FromResult(Replies.Done<CommiteeResponse>($"{request.Name} added to the committee."));
        }

        public override Task<CommiteeResponse> UpdateCommitee(CommiteeRequest request, ServerCallContext context)
        {
            if (store.Commitees.Find(request.CommiteeId) == null)
            {
                return Task.FromResult(Replies.NotFound<CommiteeResponse>("Committee member"));
            }
            if (!IsResident(request))
            {
                return Task.FromResult(NotResident(request));
            }
            store.Commitees.Update(request);
            return Task.FromResult(Replies.Done<CommiteeResponse>($"Committee member {request.Name} updated."));
        }

        public override Task<CommiteesList> GetAllCommitees(ResCommiteeLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new CommiteesList { Items = { store.Commitees.Where(c => c.ResidenceId == request.ResidenceId) } });
        }

        public override Task<CommiteeResponse> DeleteCommitee(CommiteeLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Commitees.Delete(request.CommiteeId)
                ? Replies.Done<CommiteeResponse>("Committee member deleted.")
                : Replies.NotFound<CommiteeResponse>("Committee member"));
        }

        private bool IsResident(CommiteeRequest member)
        {
            return store.Users.Where(u => u.ResidenceId == member.ResidenceId
                && string.Equals($"{u.FirstName} {u.LastName}", member.Name.Trim(), StringComparison.OrdinalIgnoreCase)).Count > 0;
        }

        private static CommiteeResponse NotResident(CommiteeRequest member)
        {
            return Replies.Failed<CommiteeResponse>(404, $"{member.Name} is not a user of this residence.");
        }
    }
}
