// Stand-in backend: the RpcDocBanner service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class DocBannerService : RpcDocBanner.RpcDocBannerBase
    {
        private readonly Store store;

        public DocBannerService(Store store)
        {
            this.store = store;
        }
    }
}
