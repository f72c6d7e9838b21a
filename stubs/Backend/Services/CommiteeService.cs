// Stand-in backend: the RpcCommitee service over the store.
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
            store.Commitees.Insert(request);
            return Task.FromResult(Replies.Done<CommiteeResponse>($"{request.Name} added to the committee."));
        }

        public override Task<CommiteeResponse> UpdateCommitee(CommiteeRequest request, ServerCallContext context)
        {
            if (store.Commitees.Find(request.CommiteeId) == null)
            {
                return Task.FromResult(Replies.NotFound<CommiteeResponse>("Committee member"));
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
    }
}
