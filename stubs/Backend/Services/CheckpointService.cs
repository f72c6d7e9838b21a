// Stand-in backend: the RpcCheckpoint service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class CheckpointService : RpcCheckpoint.RpcCheckpointBase
    {
        private readonly Store store;

        public CheckpointService(Store store)
        {
            this.store = store;
        }
    }
}
