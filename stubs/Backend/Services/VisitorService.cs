// Stand-in backend: the RpcVisitor service over the store. Visitors are registered by the
// guards' and residents' mobile app, so they come from the data file.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class VisitorService : RpcVisitor.RpcVisitorBase
    {
        private readonly Store store;

        public VisitorService(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// The visitors of a residence who came between DateCreated and DateModified, to a
        /// building and unit, with a status ("0" or an empty id: any).
        /// </summary>
        public override Task<VisitorsList> FilterGetAllVisitors(VisitorRequest request, ServerCallContext context)
        {
            return Task.FromResult(new VisitorsList
            {
                Items =
                {
                    store.Visitors.Where(v => Filters.Matches(request.ResidenceId, v.ResidenceId)
                        && Filters.InRange(v.DateCreated, request.DateCreated, request.DateModified)
                        && Filters.Matches(request.BuildingId, v.BuildingId)
                        && Filters.Matches(request.UnitId, v.UnitId)
                        && Filters.Matches(request.Status, v.Status))
                }
            });
        }

        public override Task<VisitorResponse> DeleteVisitor(VisitorLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Visitors.Delete(request.VisitorId)
                ? Replies.Done<VisitorResponse>("Visitor deleted.")
                : Replies.NotFound<VisitorResponse>("Visitor"));
        }
    }
}
