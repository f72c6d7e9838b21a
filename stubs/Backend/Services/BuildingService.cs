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

        public override Task<BuildingRequest> GetBuildingById(BuildingLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Buildings.Find(request.BuildingId) ?? Replies.NotFound<BuildingRequest>("Building"));
        }

        public override Task<BuildingResponse> InsertBuilding(BuildingRequest request, ServerCallContext context)
        {
            store.Buildings.Insert(request);
            return Task.FromResult(Replies.Done<BuildingResponse>($"Building {request.BuildingName} created."));
        }

        public override Task<BuildingResponse> UpdateBuilding(BuildingRequest request, ServerCallContext context)
        {
            return Task.FromResult(store.Buildings.Update(request)
                ? Replies.Done<BuildingResponse>($"Building {request.BuildingName} updated.")
                : Replies.NotFound<BuildingResponse>("Building"));
        }

        public override Task<BuildingsList> GetAllBuildings(Empty request, ServerCallContext context)
        {
            return Task.FromResult(new BuildingsList { Items = { store.Buildings.All() } });
        }

        public override Task<BuildingResponse> DeleteBuilding(BuildingLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Buildings.Delete(request.BuildingId)
                ? Replies.Done<BuildingResponse>("Building deleted.")
                : Replies.NotFound<BuildingResponse>("Building"));
        }
    }
}
