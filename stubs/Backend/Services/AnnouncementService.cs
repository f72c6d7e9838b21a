// Stand-in backend: the RpcAnnouncement service over the store. An announcement goes to a
// building's unit, a whole building or (the empty ids) the whole residence; the names of its
// building and unit and the users it reaches are read from their own records whenever it is
// sent. Documents are kept with the announcement and come back byte for byte.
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

        public override Task<AnnouncementRequest> GetAnnouncementById(AnnouncementLookupModel request, ServerCallContext context)
        {
            AnnouncementRequest announcement = store.Announcements.Find(request.AnnouncementId);
            return Task.FromResult(announcement == null ? Replies.NotFound<AnnouncementRequest>("Announcement") : Joined(announcement));
        }

        public override Task<AnnouncementResponse> InsertAnnouncement(AnnouncementRequest request, ServerCallContext context)
        {
            NameDocuments(request);
            request.DateCreated = Filters.Now();
            store.Announcements.Insert(request);
            return Task.FromResult(Replies.Done<AnnouncementResponse>($"Announcement {request.Title} created."));
        }

        /// <summary>
        /// Replaces the title and description (all an edit sends); the documents uploaded with the
        /// edit are added to its own.
        /// </summary>
        public override Task<AnnouncementResponse> UpdateAnnouncement(AnnouncementRequest request, ServerCallContext context)
        {
            AnnouncementRequest stored = store.Announcements.Find(request.AnnouncementId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<AnnouncementResponse>("Announcement"));
            }
            NameDocuments(request);
            stored.Title = request.Title;
            stored.Description = request.Description;
            stored.AnnouncementDocs.Add(request.AnnouncementDocs);
            store.Announcements.Update(stored);
            return Task.FromResult(Replies.Done<AnnouncementResponse>($"Announcement {request.Title} updated."));
        }

        public override Task<AnnouncementsList> GetAllAnnouncements(ResAnnouncementLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new AnnouncementsList { Items = { store.Announcements.Where(a => a.ResidenceId == request.ResidenceId).Select(Joined) } });
        }

        public override Task<AnnouncementDocsModel> GetAnnouncementDocById(AnnouncementDocLookupModel request, ServerCallContext context)
        {
            AnnouncementDocsModel document = store.Announcements.All().SelectMany(a => a.AnnouncementDocs).FirstOrDefault(d => d.AnnouncementDocId == request.AnnouncementDocId);
            return Task.FromResult(document ?? Replies.NotFound<AnnouncementDocsModel>("Document"));
        }

        public override Task<AnnouncementResponse> DeleteAnnouncement(AnnouncementLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Announcements.Delete(request.AnnouncementId)
                ? Replies.Done<AnnouncementResponse>("Announcement deleted.")
                : Replies.NotFound<AnnouncementResponse>("Announcement"));
        }

        /// <summary>
        /// The announcement with the names of its building and unit, and the users of the sold units it goes to.
        /// </summary>
        private AnnouncementRequest Joined(AnnouncementRequest announcement)
        {
            UnitRequest unit = store.Units.Find(announcement.Users);
            announcement.BuildingName = store.Buildings.Find(announcement.Building)?.BuildingName ?? "";
            announcement.UnitName = unit == null ? "" : $"{unit.UnitPrefix}-{unit.UnitFloorNumber}-{unit.UnitNumber}";
            HashSet<string> buildings = store.BuildingIdsOf(announcement.ResidenceId);
            announcement.UserList.Clear();
            announcement.UserList.Add(store.Units
                .Where(u => buildings.Contains(u.BuildingId) && Filters.Matches(announcement.Building, u.BuildingId) && Filters.Matches(announcement.Users, u.UnitId) && u.UnitStatus == UnitStatusModel.Sold)
                .Select(u => u.UserId).Distinct().Select(id => new UserRequestData { UserId = id }));
            return announcement;
        }

        private static void NameDocuments(AnnouncementRequest request)
        {
            foreach (AnnouncementDocsModel document in request.AnnouncementDocs)
            {
                document.AnnouncementDocId = Guid.NewGuid().ToString();
            }
        }
    }
}
