// Stand-in backend: the RpcSerProvider service over the store. A service provider belongs to a
// residence and keeps its logo.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class SerProviderService : RpcSerProvider.RpcSerProviderBase
    {
        private readonly Store store;

        public SerProviderService(Store store)
        {
            this.store = store;
        }

        public override Task<SerProviderRequest> GetSerProviderById(SerProviderLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.SerProviders.Find(request.SerProviderId) ?? Replies.NotFound<SerProviderRequest>("Service provider"));
        }

        public override Task<SerProviderResponse> InsertSerProvider(SerProviderRequest request, ServerCallContext context)
        {
            store.SerProviders.Insert(request);
            return Task.FromResult(Replies.Done<SerProviderResponse>($"Service provider {request.CompanyName} created."));
        }

        /// <summary>
        /// Replaces the provider's fields, and its logo when the edit sends one; it stays with its
        /// residence (an edit does not send it).
        /// </summary>
        public override Task<SerProviderResponse> UpdateSerProvider(SerProviderRequest request, ServerCallContext context)
        {
            SerProviderRequest stored = store.SerProviders.Find(request.SerProviderId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<SerProviderResponse>("Service provider"));
            }
            if (request.Logo.IsEmpty)
            {
                request.Logo = stored.Logo;
            }
            request.ResidenceId = stored.ResidenceId;
            store.SerProviders.Update(request);
            return Task.FromResult(Replies.Done<SerProviderResponse>($"Service provider {request.CompanyName} updated."));
        }

        public override Task<SerProvidersList> GetAllSerProviders(ResSerProviderLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new SerProvidersList { Items = { store.SerProviders.Where(s => s.ResidenceId == request.ResidenceId) } });
        }

        public override Task<SerProviderResponse> DeleteSerProvider(SerProviderLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.SerProviders.Delete(request.SerProviderId)
                ? Replies.Done<SerProviderResponse>("Service provider deleted.")
                : Replies.NotFound<SerProviderResponse>("Service provider"));
        }
    }
}
