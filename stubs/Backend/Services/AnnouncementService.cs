// Stand-in backend: the RpcAnnouncement service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class AnnouncementService : RpcAnnouncement.RpcAnnouncementBase
    {
        private readonly Store store;

        public AnnouncementService(Store store)
        {
            this.store = store;
        }
    }
}
