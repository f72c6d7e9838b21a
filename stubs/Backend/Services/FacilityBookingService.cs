// Stand-in backend: the RpcFacilityBooking service over the store.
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
    }
}
