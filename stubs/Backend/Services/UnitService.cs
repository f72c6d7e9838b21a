// Stand-in backend: the RpcUnit service over the store. Units are generated per building by
// Unit/View; a unit request is a unit whose status is Requested (only the mobile app makes them,
// so they come from the data file). A date a unit does not have yet is sent as year 1, the way
// a DateTime the server never set reads as text.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class UnitService : RpcUnit.RpcUnitBase
    {
        private const string NoDate = "0001-01-01T00:00:00";

        private readonly Store store;

        public UnitService(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// Stores the units of one building.
        /// </summary>
        public override Task<UnitResponse> InsertUnit(UnitRequestList request, ServerCallContext context)
        {
            foreach (UnitRequest unit in request.Items)
            {
                unit.BuildingId = request.BuildingId;
                store.Units.Insert(unit);
            }
            return Task.FromResult(Replies.Done<UnitResponse>($"{request.Items.Count} units created."));
        }

        public override Task<UnitRequest> GetUnitById(UnitLookupModel request, ServerCallContext context)
        {
            UnitRequest unit = store.Units.Find(request.UnitId);
            return Task.FromResult(unit == null ? Replies.NotFound<UnitRequest>("Unit") : Dated(unit));
        }

        /// <summary>
        /// Replaces what an edit sets (user, role, furnish type, tenure, price, rooms, status,
        /// sold date ...), keeping the unit's name and building, which the edit does not send.
        /// </summary>
        public override Task<UnitResponse> UpdateUnit(UnitRequest request, ServerCallContext context)
        {
            UnitRequest stored = store.Units.Find(request.UnitId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<UnitResponse>("Unit"));
            }
            request.BuildingId = stored.BuildingId;
            request.UnitPrefix = stored.UnitPrefix;
            request.UnitFloorNumber = stored.UnitFloorNumber;
            if (request.UnitNumber == "")
            {
                request.UnitNumber = stored.UnitNumber;
            }
            if (request.UserId == Guid.Empty.ToString())
            {
                request.UserId = "";
            }
            store.Units.Update(request);
            return Task.FromResult(Replies.Done<UnitResponse>($"Unit {stored.UnitPrefix}-{stored.UnitFloorNumber}-{stored.UnitNumber} updated."));
        }

        /// <summary>
        /// The units of a building.
        /// </summary>
        public override Task<UnitsList> GetUnitListById(UnitListLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new UnitsList { Items = { store.Units.Where(u => u.BuildingId == request.BuildingId).Select(Dated) } });
        }

        /// <summary>
        /// The unit requests of a residence (of every residence for the empty id).
        /// </summary>
        public override Task<UnitsList> GetResidentUnitListById(ResidentUnitListLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new UnitsList { Items = { OfResidence(request.ResidentId, UnitStatusModel.Requested) } });
        }

        /// <summary>
        /// The sold units of a residence (of every residence for the empty id).
        /// </summary>
        public override Task<UnitsList> GetSoldUnitList(ResidentUnitListLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new UnitsList { Items = { OfResidence(request.ResidentId, UnitStatusModel.Sold) } });
        }

        /// <summary>
        /// The sold units of a building.
        /// </summary>
        public override Task<UnitsList> GetSoldUnitListById(UnitListLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new UnitsList { Items = { store.Units.Where(u => u.BuildingId == request.BuildingId && u.UnitStatus == UnitStatusModel.Sold) } });
        }

        public override Task<UnitResponse> DeleteUnit(UnitLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Units.Delete(request.UnitId)
                ? Replies.Done<UnitResponse>("Unit deleted.")
                : Replies.NotFound<UnitResponse>("Unit"));
        }

        /// <summary>
        /// Deletes every unit of a building.
        /// </summary>
        public override Task<UnitResponse> DeleteAllUnit(UnitListLookupModel request, ServerCallContext context)
        {
            int deleted = store.Units.RemoveAll(u => u.BuildingId == request.BuildingId);
            return Task.FromResult(deleted > 0
                ? Replies.Done<UnitResponse>($"{deleted} units deleted.")
                : Replies.NotFound<UnitResponse>("Units of the building"));
        }

        private IEnumerable<UnitRequest> OfResidence(string residenceId, UnitStatusModel status)
        {
            HashSet<string> buildingIds = store.BuildingIdsOf(residenceId);
            return store.Units.Where(u => u.UnitStatus == status && (Filters.IsAny(residenceId) || buildingIds.Contains(u.BuildingId))).Select(Dated);
        }

        private static UnitRequest Dated(UnitRequest unit)
        {
            unit.LeaseFrom = unit.LeaseFrom == "" ? NoDate : unit.LeaseFrom;
            unit.LeaseTo = unit.LeaseTo == "" ? NoDate : unit.LeaseTo;
            unit.UnitSoldDate = unit.UnitSoldDate == "" ? NoDate : unit.UnitSoldDate;
            return unit;
        }
    }
}
