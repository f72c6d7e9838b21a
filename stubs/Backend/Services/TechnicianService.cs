// Stand-in backend: the RpcTechnician service over the store. A technician keeps its documents
// (each viewed and deleted on its own, byte for byte) and the proof image its mobile app sends;
// its name is read from its user whenever it is sent.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class TechnicianService : RpcTechnician.RpcTechnicianBase
    {
        private readonly Store store;

        public TechnicianService(Store store)
        {
            this.store = store;
        }

        public override Task<TechnicianRequest> GetTechnicianById(TechnicianLookupModel request, ServerCallContext context)
        {
            TechnicianRequest technician = store.Technicians.Find(request.TechnicianId);
            return Task.FromResult(technician == null ? Replies.NotFound<TechnicianRequest>("Technician") : Named(technician));
        }

        public override Task<TechnicianResponse> InsertTechnician(TechnicianRequest request, ServerCallContext context)
        {
            NameDocuments(request);
            request.DateCreated = Filters.Now();
            store.Technicians.Insert(request);
            return Task.FromResult(Replies.Done<TechnicianResponse>($"Technician {Named(request).TechnicianName} created."));
        }

        /// <summary>
        /// Replaces the technician's fields, keeping what the edit leaves empty (user, management,
        /// proof) and its creation date; the documents uploaded with the edit are added
        /// to its own.
        /// </summary>
        public override Task<TechnicianResponse> UpdateTechnician(TechnicianRequest request, ServerCallContext context)
        {
            TechnicianRequest stored = store.Technicians.Find(request.TechnicianId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<TechnicianResponse>("Technician"));
            }
            NameDocuments(request);
            request.TechnicianDocs.Add(stored.TechnicianDocs);
            if (string.IsNullOrEmpty(request.TechnicianUserId))
            {
                request.TechnicianUserId = stored.TechnicianUserId;
            }
            if (string.IsNullOrEmpty(request.ManagementId))
            {
                request.ManagementId = stored.ManagementId;
            }
            if (request.Proof.IsEmpty)
            {
                request.Proof = stored.Proof;
            }
            request.DateCreated = stored.DateCreated;
            store.Technicians.Update(request);
            return Task.FromResult(Replies.Done<TechnicianResponse>($"Technician {Named(request).TechnicianName} updated."));
        }

        /// <summary>
        /// The technicians made from DateCreated to DateModified, of the user, status and priority
        /// asked for (an empty id, SNull or PrioritiesNull means any).
        /// </summary>
        public override Task<TechniciansList> GetAllTechniciansFilter(TechnicianRequest request, ServerCallContext context)
        {
            return Task.FromResult(new TechniciansList
            {
                Items =
                {
                    store.Technicians.Where(t => Filters.Matches(request.TechnicianUserId, t.TechnicianUserId)
                        && (request.Status == SOLRITRA.Utility.Models.Status.Snull || request.Status == t.Status)
                        && (request.Priorities == PrioritiesModel.PrioritiesNull || request.Priorities == t.Priorities)
                        && Filters.InRange(t.DateCreated, request.DateCreated, request.DateModified)).Select(Named)
                }
            });
        }

        /// <summary>
        /// One document; the request's TechnicianId carries the document's id.
        /// </summary>
        public override Task<TechnicianDocsModel> ViewTechnicianById(TechnicianLookupModel request, ServerCallContext context)
        {
            TechnicianDocsModel document = store.Technicians.All().SelectMany(t => t.TechnicianDocs).FirstOrDefault(d => d.TechnicianDocId == request.TechnicianId);
            return Task.FromResult(document ?? Replies.NotFound<TechnicianDocsModel>("Document"));
        }

        public override Task<TechnicianResponse> DeleteTechnician(TechnicianLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Technicians.Delete(request.TechnicianId)
                ? Replies.Done<TechnicianResponse>("Technician deleted.")
                : Replies.NotFound<TechnicianResponse>("Technician"));
        }

        /// <summary>
        /// Removes one document from its technician; the request's TechnicianId carries the
        /// document's id.
        /// </summary>
        public override Task<TechnicianResponse> DeleteTechnicianDocument(TechnicianLookupModel request, ServerCallContext context)
        {
            TechnicianRequest technician = store.Technicians.All().FirstOrDefault(t => t.TechnicianDocs.Any(d => d.TechnicianDocId == request.TechnicianId));
            if (technician == null)
            {
                return Task.FromResult(Replies.NotFound<TechnicianResponse>("Document"));
            }
            technician.TechnicianDocs.Remove(technician.TechnicianDocs.First(d => d.TechnicianDocId == request.TechnicianId));
            store.Technicians.Update(technician);
            return Task.FromResult(Replies.Done<TechnicianResponse>("Document deleted."));
        }

        private TechnicianRequest Named(TechnicianRequest technician)
        {
            UserRequest user = store.Users.Find(technician.TechnicianUserId);
            technician.TechnicianName = user == null ? "" : $"{user.FirstName} {user.LastName}";
            return technician;
        }

        private static void NameDocuments(TechnicianRequest request)
        {
            foreach (TechnicianDocsModel document in request.TechnicianDocs)
            {
                document.TechnicianDocId = Guid.NewGuid().ToString();
            }
        }
    }
}
