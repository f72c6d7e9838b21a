// Stand-in backend: the RpcComplaint service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class ComplaintService : RpcComplaint.RpcComplaintBase
    {
        private readonly Store store;

        public ComplaintService(Store store)
        {
            this.store = store;
        }
    }
}
