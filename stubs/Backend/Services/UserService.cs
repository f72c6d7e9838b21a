// Stand-in backend: the RpcUser service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class UserService : RpcUser.RpcUserBase
    {
        private readonly Store store;

        public UserService(Store store)
        {
            this.store = store;
        }
    }
}
