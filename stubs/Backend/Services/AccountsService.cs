// Stand-in backend: the RpcAccounts service over the store. An account is one fee of a unit,
// kept under the residence of the unit's building; the resident marks it paid, which asks the
// administrator to verify the payment.
using Grpc.Core;
using SOLRITRA.Utility.Models;
using SOLRITRA.Utility.Models.Enum;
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

        /// <summary>
        /// The fees of a unit.
        /// </summary>
        public override Task<AccountsList> GetUnitAccountsById(UnitAccountsRequest request, ServerCallContext context)
        {
            return Task.FromResult(new AccountsList { Items = { store.Accounts.Where(a => a.UnitId == request.UnitId) } });
        }

        public override Task<AccountsResponse> InsertAccounts(AccountsRequest request, ServerCallContext context)
        {
            UnitRequest unit = store.Units.Find(request.UnitId);
            if (unit == null)
            {
                return Task.FromResult(Replies.NotFound<AccountsResponse>("Unit"));
            }
            request.ResidenceId = store.Residences.All().FirstOrDefault(r => r.ResBuilding.Any(b => b.BuildingId == unit.BuildingId))?.ResidenceId ?? request.ResidenceId;
            request.DateCreated = Filters.Now();
            store.Accounts.Insert(request);
            return Task.FromResult(Replies.Done<AccountsResponse>($"Fee {request.FeeTitle} added."));
        }

        /// <summary>
        /// Replaces the title, amount, description and payment status, which are all an edit sends.
        /// </summary>
        public override Task<AccountsResponse> UpdateAccounts(AccountsRequest request, ServerCallContext context)
        {
            AccountsRequest stored = store.Accounts.Find(request.AccountsId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<AccountsResponse>("Fee"));
            }
            stored.FeeTitle = request.FeeTitle;
            stored.Fees = request.Fees;
            stored.Description = request.Description;
            stored.PaymentStatus = request.PaymentStatus;
            store.Accounts.Update(stored);
            return Task.FromResult(Replies.Done<AccountsResponse>($"Fee {stored.FeeTitle} updated."));
        }

        /// <summary>
        /// The administrator verifies or rejects a payment.
        /// </summary>
        public override Task<AccountsResponse> AdminStatusUpdateAccounts(AccountsRequest request, ServerCallContext context)
        {
            AccountsRequest stored = store.Accounts.Find(request.AccountsId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<AccountsResponse>("Fee"));
            }
            stored.AdminpaymentStatus = request.AdminpaymentStatus;
            store.Accounts.Update(stored);
            return Task.FromResult(Replies.Done<AccountsResponse>($"Fee {stored.FeeTitle}: {stored.AdminpaymentStatus}."));
        }

        /// <summary>
        /// Marks a fee paid; the administrator is then asked to verify the payment.
        /// </summary>
        public override Task<AccountsResponse> StatusUpdateAccounts(AccountsRequest request, ServerCallContext context)
        {
            AccountsRequest stored = store.Accounts.Find(request.AccountsId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<AccountsResponse>("Fee"));
            }
            stored.PaymentStatus = PaymentStatus.Paid;
            stored.AdminpaymentStatus = AdminpaymentStatusModel.PaymentRequested;
            store.Accounts.Update(stored);
            return Task.FromResult(Replies.Done<AccountsResponse>($"Fee {stored.FeeTitle} marked paid."));
        }

        /// <summary>
        /// The fees of a residence (of every residence for the empty id).
        /// </summary>
        public override Task<AccountsList> GetUnitAllAccounts(ResidenceAccountsLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new AccountsList { Items = { store.Accounts.Where(a => Filters.Matches(request.ResidenceId, a.ResidenceId)) } });
        }

        /// <summary>
        /// The fees of a residence made between DateCreated and DateModified, for one bill type
        /// and payment status (Nill: any).
        /// </summary>
        public override Task<AccountsList> GetAllAccounts(ResidenceAccountsLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new AccountsList
            {
                Items =
                {
                    store.Accounts.Where(a => Filters.Matches(request.ResidenceId, a.ResidenceId)
                        && Filters.InRange(a.DateCreated, request.DateCreated, request.DateModified)
                        && (request.PaymentFor == Bill.Nill || a.PaymentFor == request.PaymentFor)
                        && (request.PaymentStatus == PaymentStatus.Nill || a.PaymentStatus == request.PaymentStatus))
                }
            });
        }

        public override Task<AccountsResponse> DeleteAccounts(AccountsLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Accounts.Delete(request.AccountsId)
                ? Replies.Done<AccountsResponse>("Fee deleted.")
                : Replies.NotFound<AccountsResponse>("Fee"));
        }
    }
}
