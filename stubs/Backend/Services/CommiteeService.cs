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
    }
}
