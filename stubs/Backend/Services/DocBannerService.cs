// Stand-in backend: the RpcDocBanner service over the store; the files are kept with their
// document or banner and come back byte for byte.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class DocBannerService : RpcDocBanner.RpcDocBannerBase
    {
        private readonly Store store;

        public DocBannerService(Store store)
        {
            this.store = store;
        }

        public override Task<DocBannerRequest> GetDocBannerById(DocBannerLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.DocBanners.Find(request.DocBannerId) ?? Replies.NotFound<DocBannerRequest>("Document or banner"));
        }

        public override Task<DocBannerResponse> InsertDocBanner(DocBannerRequest request, ServerCallContext context)
        {
            NameDocuments(request);
            store.DocBanners.Insert(request);
            return Task.FromResult(Replies.Done<DocBannerResponse>($"{request.DocBannerType} {request.Title} created."));
        }

        /// <summary>
        /// Replaces the title, description and type, keeping the residence (an edit does not send
        /// it); the files uploaded with the edit are added to its own.
        /// </summary>
        public override Task<DocBannerResponse> UpdateDocBanner(DocBannerRequest request, ServerCallContext context)
        {
            DocBannerRequest stored = store.DocBanners.Find(request.DocBannerId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<DocBannerResponse>("Document or banner"));
            }
            NameDocuments(request);
            request.ResidenceId = stored.ResidenceId;
            request.DocBannerDocs.Add(stored.DocBannerDocs);
            store.DocBanners.Update(request);
            return Task.FromResult(Replies.Done<DocBannerResponse>($"{request.DocBannerType} {request.Title} updated."));
        }

        public override Task<DocBannersList> GetAllDocBanners(ResDocBannerLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new DocBannersList { Items = { store.DocBanners.Where(d => d.ResidenceId == request.ResidenceId) } });
        }

        public override Task<DocBannerDocsModel> GetDocBannerDocById(DocBannerDocLookupModel request, ServerCallContext context)
        {
            DocBannerDocsModel document = store.DocBanners.All().SelectMany(d => d.DocBannerDocs).FirstOrDefault(d => d.DocBannerDocId == request.DocBannerDocId);
            return Task.FromResult(document ?? Replies.NotFound<DocBannerDocsModel>("File"));
        }

        public override Task<DocBannerResponse> DeleteDocBanner(DocBannerLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.DocBanners.Delete(request.DocBannerId)
                ? Replies.Done<DocBannerResponse>("Document or banner deleted.")
                : Replies.NotFound<DocBannerResponse>("Document or banner"));
        }

        private static void NameDocuments(DocBannerRequest request)
        {
            foreach (DocBannerDocsModel document in request.DocBannerDocs)
            {
                document.DocBannerDocId = Guid.NewGuid().ToString();
            }
        }
    }
}
