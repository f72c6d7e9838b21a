// Stand-in backend: the RpcUnit service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class UnitService : RpcUnit.RpcUnitBase
    {
        private readonly Store store;

        public UnitService(Store store)
        {
            this.store = store;
        }
    }
}
