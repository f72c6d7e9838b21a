// Stand-in backend: the RpcFacilityBooking service over the store. Bookings are made by the
// residents' mobile app and come from data.json; the web app lists, filters, approves or
// rejects, and deletes them.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class FacilityBookingService : RpcFacilityBooking.RpcFacilityBookingBase
    {
        private readonly Store store;

        public FacilityBookingService(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// The residence's bookings made from DateCreated to DateModified, of the user, the
        /// facility and the status asked for (an empty id or SNull means any).
        /// </summary>
        public override Task<FacilityBookingsList> GetAllFillterFacilityBookings(FacilityBookingRequest request, ServerCallContext context)
        {
            return Task.FromResult(new FacilityBookingsList
            {
                Items =
                {
                    store.FacilityBookings.Where(b => b.ResidenceId == request.ResidenceId
                        && Filters.Matches(request.UserId, b.UserId)
                        && Filters.Matches(request.FacilityId, b.FacilityId)
                        && (request.Status == StatusModel.Snull || request.Status == b.Status)
                        && Filters.InRange(b.DateCreated, request.DateCreated, request.DateModified))
                }
            });
        }

        public override Task<FacilityBookingResponse> StatusUpdateFacilityBooking(FacilityBookingRequest request, ServerCallContext context)
        {
            FacilityBookingRequest booking = store.FacilityBookings.Find(request.FacilityBookingId);
            if (booking == null)
            {
                return Task.FromResult(Replies.NotFound<FacilityBookingResponse>("Facility booking"));
            }
            booking.Status = request.Status;
            store.FacilityBookings.Update(booking);
            return Task.FromResult(Replies.Done<FacilityBookingResponse>($"Facility booking set to {booking.Status}."));
        }

        public override Task<FacilityBookingResponse> DeleteFacilityBooking(FacilityBookingLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.FacilityBookings.Delete(request.FacilityBookingId)
                ? Replies.Done<FacilityBookingResponse>("Facility booking deleted.")
                : Replies.NotFound<FacilityBookingResponse>("Facility booking"));
        }
    }
}
