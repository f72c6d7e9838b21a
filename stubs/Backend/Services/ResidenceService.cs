// Stand-in backend: the RpcResidence service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class ResidenceService : RpcResidence.RpcResidenceBase
    {
        private readonly Store store;

        public ResidenceService(Store store)
        {
            this.store = store;
        }
    }
}
