// Stand-in backend: the RpcManagement service over the store; documents are kept with the
// company and come back byte for byte.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class ManagementService : RpcManagement.RpcManagementBase
    {
        private readonly Store store;

        public ManagementService(Store store)
        {
            this.store = store;
        }

        public override Task<ManagementRequest> GetManagementById(ManagementLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Managements.Find(request.ManagementId) ?? Replies.NotFound<ManagementRequest>("Management company"));
        }

        public override Task<ManagementResponse> InsertManagement(ManagementRequest request, ServerCallContext context)
        {
            NameDocuments(request);
            store.Managements.Insert(request);
            return Task.FromResult(Replies.Done<ManagementResponse>($"Management company {request.Name} created."));
        }

        /// <summary>
        /// Replaces the company's fields; the documents uploaded with the edit are added to its own.
        /// </summary>
        public override Task<ManagementResponse> UpdateManagement(ManagementRequest request, ServerCallContext context)
        {
            ManagementRequest stored = store.Managements.Find(request.ManagementId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<ManagementResponse>("Management company"));
            }
            NameDocuments(request);
            request.ManagementDocs.Add(stored.ManagementDocs);
            store.Managements.Update(request);
            return Task.FromResult(Replies.Done<ManagementResponse>($"Management company {request.Name} updated."));
        }

        public override Task<ManagementsList> GetAllManagements(Empty request, ServerCallContext context)
        {
            return Task.FromResult(new ManagementsList { Items = { store.Managements.All() } });
        }

        public override Task<ManagementDocModel> GetManagementDocById(ManagementDocLookUpModel request, ServerCallContext context)
        {
            ManagementDocModel document = store.Managements.All().SelectMany(m => m.ManagementDocs).FirstOrDefault(d => d.ManagementDocId == request.ManagementDocId);
            return Task.FromResult(document ?? Replies.NotFound<ManagementDocModel>("Document"));
        }

        public override Task<ManagementResponse> DeleteManagement(ManagementLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Managements.Delete(request.ManagementId)
                ? Replies.Done<ManagementResponse>("Management company deleted.")
                : Replies.NotFound<ManagementResponse>("Management company"));
        }

        private static void NameDocuments(ManagementRequest request)
        {
            foreach (ManagementDocModel document in request.ManagementDocs)
            {
                document.ManagementDocId = Guid.NewGuid().ToString();
            }
        }
    }
}
