// Stand-in backend: the RpcInquiry service over the store.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class InquiryService : RpcInquiry.RpcInquiryBase
    {
        private readonly Store store;

        public InquiryService(Store store)
        {
            this.store = store;
        }

        public override Task<InquiryRequest> GetInquiryById(InquiryLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Inquiries.Find(request.InquiryId) ?? Replies.NotFound<InquiryRequest>("Inquiry"));
        }

        public override Task<InquiryResponse> InsertInquiry(InquiryRequest request, ServerCallContext context)
        {
            store.Inquiries.Insert(request);
            return Task.FromResult(Replies.Done<InquiryResponse>("Inquiry created."));
        }

        /// <summary>
        /// Replaces the question, answer and status, keeping the residence (an edit does not send it).
        /// </summary>
        public override Task<InquiryResponse> UpdateInquiry(InquiryRequest request, ServerCallContext context)
        {
            InquiryRequest stored = store.Inquiries.Find(request.InquiryId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<InquiryResponse>("Inquiry"));
            }
            request.ResidenceId = stored.ResidenceId;
            store.Inquiries.Update(request);
            return Task.FromResult(Replies.Done<InquiryResponse>("Inquiry updated."));
        }

        public override Task<InquirysList> GetAllInquirys(ResInquiryLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new InquirysList { Items = { store.Inquiries.Where(i => i.ResidenceId == request.ResidenceId) } });
        }

        public override Task<InquiryResponse> DeleteInquiry(InquiryLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Inquiries.Delete(request.InquiryId)
                ? Replies.Done<InquiryResponse>("Inquiry deleted.")
                : Replies.NotFound<InquiryResponse>("Inquiry"));
        }
    }
}
