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

        public override Task<FacilityRequest> GetFacilityById(FacilityLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Facilities.Find(request.FacilityId) ?? Replies.NotFound<FacilityRequest>("Facility"));
        }

        public override Task<FacilityResponse> InsertFacility(FacilityRequest request, ServerCallContext context)
        {
            store.Facilities.Insert(request);
            return Task.FromResult(Replies.Done<FacilityResponse>($"Facility {request.Name} created."));
        }

        public override Task<FacilityResponse> UpdateFacility(FacilityRequest request, ServerCallContext context)
        {
            return Task.FromResult(store.Facilities.Update(request)
                ? Replies.Done<FacilityResponse>($"Facility {request.Name} updated.")
                : Replies.NotFound<FacilityResponse>("Facility"));
        }

        public override Task<FacilitiesList> GetAllFacilities(Empty request, ServerCallContext context)
        {
            return Task.FromResult(new FacilitiesList { Items = { store.Facilities.All() } });
        }

        /// <summary>
        /// The facilities a residence has.
        /// </summary>
        public override Task<FacilitiesList> GetAllFacilitiesByResidenceById(ResidenceFacilityLookupModel request, ServerCallContext context)
        {
            HashSet<string> facilityIds = store.Residences.Find(request.ResidenceId)?.ResFacility.Select(f => f.FacilityId).ToHashSet() ?? new HashSet<string>();
            return Task.FromResult(new FacilitiesList { Items = { store.Facilities.Where(f => facilityIds.Contains(f.FacilityId)) } });
        }

        public override Task<FacilityResponse> DeleteFacility(FacilityLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Facilities.Delete(request.FacilityId)
                ? Replies.Done<FacilityResponse>("Facility deleted.")
                : Replies.NotFound<FacilityResponse>("Facility"));
        }
    }
}
