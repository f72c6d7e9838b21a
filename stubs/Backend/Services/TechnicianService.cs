// Stand-in backend: the RpcTechnician service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class TechnicianService : RpcTechnician.RpcTechnicianBase
    {
        private readonly Store store;

        public TechnicianService(Store store)
        {
            this.store = store;
        }
    }
}
