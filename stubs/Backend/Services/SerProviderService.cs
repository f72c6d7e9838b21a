// Stand-in backend: the RpcSerProvider service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class SerProviderService : RpcSerProvider.RpcSerProviderBase
    {
        private readonly Store store;

        public SerProviderService(Store store)
        {
            this.store = store;
        }
    }
}
