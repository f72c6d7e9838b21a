// Stand-in backend: the RpcFacility service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class FacilityService : RpcFacility.RpcFacilityBase
    {
        private readonly Store store;

        public FacilityService(Store store)
        {
            this.store = store;
        }
    }
}
