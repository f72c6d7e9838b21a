// Stand-in backend: the RpcBuilding service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class BuildingService : RpcBuilding.RpcBuildingBase
    {
        private readonly Store store;

        public BuildingService(Store store)
        {
            this.store = store;
        }
    }
}
