// Stand-in backend: the RpcComplaint service over the store. The list is filtered by the
// residence, the status (none = any) and the days of DateCreated to DateModified that the
// request carries. Documents are kept with the complaint and come back byte for byte.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class ComplaintService : RpcComplaint.RpcComplaintBase
    {
        private readonly Store store;

        public ComplaintService(Store store)
        {
            this.store = store;
        }

        public override Task<ComplaintRequest> GetComplaintById(ComplaintLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Complaints.Find(request.ComplaintId) ?? Replies.NotFound<ComplaintRequest>("Complaint"));
        }

        public override Task<ComplaintResponse> InsertComplaint(ComplaintRequest request, ServerCallContext context)
        {
            NameDocuments(request);
            request.DateCreated = Filters.Now();
            store.Complaints.Insert(request);
            return Task.FromResult(Replies.Done<ComplaintResponse>($"Complaint {request.Subject} filed."));
        }

        /// <summary>
        /// Replaces the subject, message and status (all an edit sends); the documents uploaded
        /// with the edit are added to its own.
        /// </summary>
        public override Task<ComplaintResponse> UpdateComplaint(ComplaintRequest request, ServerCallContext context)
        {
            ComplaintRequest stored = store.Complaints.Find(request.ComplaintId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<ComplaintResponse>("Complaint"));
            }
            NameDocuments(request);
            stored.Subject = request.Subject;
            stored.Message = request.Message;
            stored.Status = request.Status;
            stored.DateModified = Filters.Now();
            stored.ComplaintDocs.Add(request.ComplaintDocs);
            store.Complaints.Update(stored);
            return Task.FromResult(Replies.Done<ComplaintResponse>($"Complaint {request.Subject} updated."));
        }

        public override Task<ComplaintsList> GetFiltterAllComplaints(ComplaintRequest request, ServerCallContext context)
        {
            return Task.FromResult(new ComplaintsList
            {
                Items =
                {
                    store.Complaints.Where(c => c.ResidenceId == request.ResidenceId
                        && (request.Status == SOLRITRA.Utility.Models.Status.Snull || c.Status == request.Status)
                        && Filters.InRange(c.DateCreated, request.DateCreated, request.DateModified))
                }
            });
        }

        public override Task<ComplaintDocsModel> GetComplaintDocById(ComplaintDocLookupModel request, ServerCallContext context)
        {
            ComplaintDocsModel document = store.Complaints.All().SelectMany(c => c.ComplaintDocs).FirstOrDefault(d => d.ComplaintDocId == request.ComplaintDocId);
            return Task.FromResult(document ?? Replies.NotFound<ComplaintDocsModel>("Document"));
        }

        public override Task<ComplaintResponse> DeleteComplaint(ComplaintLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Complaints.Delete(request.ComplaintId)
                ? Replies.Done<ComplaintResponse>("Complaint deleted.")
                : Replies.NotFound<ComplaintResponse>("Complaint"));
        }

        private static void NameDocuments(ComplaintRequest request)
        {
            foreach (ComplaintDocsModel document in request.ComplaintDocs)
            {
                document.ComplaintDocId = Guid.NewGuid().ToString();
            }
        }
    }
}
