// Stand-in backend: the dashboard figures, counted from the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class DashboardService : RpcDashboard.RpcDashboardBase
    {
        private readonly Store store;

        public DashboardService(Store store)
        {
            this.store = store;
        }

        public override Task<SuperAdminDashboardModel> SuperAdminProvider(Empty request, ServerCallContext context)
        {
            return Task.FromResult(new SuperAdminDashboardModel
            {
                TotalResidences = store.Residences.All().Count,
                TotalManagements = store.Managements.All().Count,
                TotalBuildings = store.Buildings.All().Count,
                TotalFacilities = store.Facilities.All().Count,
                TotalUsers = store.Users.All().Count
            });
        }

        public override Task<ManagementAdminDashboardModel> ManagementAdminProvider(DResidenceLookupModel request, ServerCallContext context)
        {
            HashSet<string> buildingIds = store.BuildingIdsOf(request.ResidenceId);
            List<UnitRequest> units = store.Units.Where(u => buildingIds.Contains(u.BuildingId));
            return Task.FromResult(new ManagementAdminDashboardModel
            {
                TotalUnits = units.Count,
                TotalSoldUnits = units.Count(u => u.UnitStatus == UnitStatusModel.Sold),
                TotalUsers = store.Users.Where(u => u.ResidenceId == request.ResidenceId).Count,
                TotalVisitors = store.Visitors.Where(v => v.ResidenceId == request.ResidenceId).Count,
                TotalComplaints = store.Complaints.Where(c => c.ResidenceId == request.ResidenceId).Count,
                TotalFacilityBookings = store.FacilityBookings.Where(b => b.ResidenceId == request.ResidenceId).Count
            });
        }
    }
}
