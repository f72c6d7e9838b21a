// Stand-in backend: the RpcManagement service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class ManagementService : RpcManagement.RpcManagementBase
    {
        private readonly Store store;

        public ManagementService(Store store)
        {
            this.store = store;
        }
    }
}
