// Stand-in backend: the RpcAccounts service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class AccountsService : RpcAccounts.RpcAccountsBase
    {
        private readonly Store store;

        public AccountsService(Store store)
        {
            this.store = store;
        }
    }
}
