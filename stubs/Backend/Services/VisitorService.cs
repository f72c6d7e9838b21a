// Stand-in backend: the RpcVisitor service over the store.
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
    }
}
