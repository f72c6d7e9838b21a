// Stand-in backend: the RpcResidence service over the store. A residence keeps the ids of its
// buildings, facilities and management company; their names and state are read from their own
// records whenever it is sent. Its parking lots are numbered 1 to VisitorParking.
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

        public override Task<ResidenceRequest> GetResidenceById(ResidenceLookupModel request, ServerCallContext context)
        {
            ResidenceRequest residence = store.Residences.Find(request.ResidenceId);
            return Task.FromResult(residence == null ? Replies.NotFound<ResidenceRequest>("Residence") : Joined(residence));
        }

        public override Task<ResidenceResponse> InsertResidence(ResidenceRequest request, ServerCallContext context)
        {
            NameDocuments(request);
            store.Residences.Insert(request);
            return Task.FromResult(Replies.Done<ResidenceResponse>($"Residence {request.ResidenceName} created."));
        }

        /// <summary>
        /// Replaces the residence's fields, keeping its parking and unit counts (an edit does not
        /// send them); the documents uploaded with the edit are added to its own.
        /// </summary>
        public override Task<ResidenceResponse> UpdateResidence(ResidenceRequest request, ServerCallContext context)
        {
            ResidenceRequest stored = store.Residences.Find(request.ResidenceId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<ResidenceResponse>("Residence"));
            }
            NameDocuments(request);
            request.ResidenceDocs.Add(stored.ResidenceDocs);
            request.VisitorParking = stored.VisitorParking;
            request.Residencecount = stored.Residencecount;
            store.Residences.Update(request);
            return Task.FromResult(Replies.Done<ResidenceResponse>($"Residence {request.ResidenceName} updated."));
        }

        public override Task<ResidencesList> GetAllResidences(Empty request, ServerCallContext context)
        {
            return Task.FromResult(new ResidencesList { Items = { store.Residences.All().Select(Joined) } });
        }

        public override Task<ResidenceDocModel> GetResidenceDocById(ResidenceDocLookUpModel request, ServerCallContext context)
        {
            ResidenceDocModel document = store.Residences.All().SelectMany(r => r.ResidenceDocs).FirstOrDefault(d => d.ResidenceDocId == request.ResidenceDocId);
            return Task.FromResult(document ?? Replies.NotFound<ResidenceDocModel>("Document"));
        }

        public override Task<ResidenceResponse> DeleteResidence(ResidenceLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Residences.Delete(request.ResidenceId)
                ? Replies.Done<ResidenceResponse>("Residence deleted.")
                : Replies.NotFound<ResidenceResponse>("Residence"));
        }

        /// <summary>
        /// Every parking lot of the residence, with the user who holds it.
        /// </summary>
        public override Task<ResidencesParkingList> GetResidenceAllParkingListById(ResidenceLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new ResidencesParkingList { Items = { ParkingLots(request.ResidenceId) } });
        }

        /// <summary>
        /// The parking lots of the residence that no user holds.
        /// </summary>
        public override Task<ResidencesParkingList> GetResidenceAvailableParkingListForuserById(ResidenceLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new ResidencesParkingList { Items = { ParkingLots(request.ResidenceId).Where(lot => lot.UserId == "") } });
        }

        private IEnumerable<ResidenceParkingModel> ParkingLots(string residenceId)
        {
            int lots = store.Residences.Find(residenceId)?.VisitorParking ?? 0;
            List<UserRequest> users = store.Users.Where(u => u.ResidenceId == residenceId);
            return Enumerable.Range(1, lots).Select(number =>
            {
                UserRequest holder = users.FirstOrDefault(u => u.ParkingLotNo == number.ToString());
                return new ResidenceParkingModel
                {
                    ParkingLotNo = number.ToString(),
                    UserId = holder?.UserId ?? "",
                    UserName = holder == null ? "" : $"{holder.FirstName} {holder.LastName}"
                };
            });
        }

        /// <summary>
        /// The residence with the current names and state of its buildings, facilities and
        /// management company; buildings and facilities deleted since are left out.
        /// </summary>
        private ResidenceRequest Joined(ResidenceRequest residence)
        {
            var buildings = residence.ResBuilding.Select(b => store.Buildings.Find(b.BuildingId)).Where(b => b != null).ToList();
            residence.ResBuilding.Clear();
            residence.ResBuilding.Add(buildings.Select(b => new ResBuilding
            {
                BuildingId = b.BuildingId,
                BuildingName = b.BuildingName,
                Status = b.Status,
                BuildingPrefix = b.BuildingPrefix,
                TotalFloor = b.TotalFloor,
                UnitPerFloor = b.UnitPerFloor,
                IsUnitCreated = store.Units.Where(u => u.BuildingId == b.BuildingId).Count > 0
            }));
            var facilities = residence.ResFacility.Select(f => store.Facilities.Find(f.FacilityId)).Where(f => f != null).ToList();
            residence.ResFacility.Clear();
            residence.ResFacility.Add(facilities.Select(f => new ResFacility { FacilityId = f.FacilityId, FacilityName = f.Name }));
            residence.ManagementName = store.Managements.Find(residence.ManagementId)?.Name ?? "";
            return residence;
        }

        private static void NameDocuments(ResidenceRequest request)
        {
            foreach (ResidenceDocModel document in request.ResidenceDocs)
            {
                document.ResidenceDocId = Guid.NewGuid().ToString();
            }
        }
    }
}
