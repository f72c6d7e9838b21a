// Stand-in backend: the RpcSlot service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class SlotService : RpcSlot.RpcSlotBase
    {
        private readonly Store store;

        public SlotService(Store store)
        {
            this.store = store;
        }
    }
}
