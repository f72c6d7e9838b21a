// Stand-in backend: the RpcInquiry service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class InquiryService : RpcInquiry.RpcInquiryBase
    {
        private readonly Store store;

        public InquiryService(Store store)
        {
            this.store = store;
        }
    }
}
