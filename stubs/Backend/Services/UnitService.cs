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

        /// <summary>
        /// The sold units of a building.
        /// </summary>
        public override Task<UnitsList> GetSoldUnitListById(UnitListLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new UnitsList { Items = { store.Units.Where(u => u.BuildingId == request.BuildingId && u.UnitStatus == UnitStatusModel.Sold) } });
        }
    }
}
