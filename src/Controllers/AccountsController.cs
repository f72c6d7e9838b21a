/*
 * Turns account and fee screens into gRPC calls on the accounts and unit services and turns the
 * replies into views or redirects. Each action takes the residence and user ids and the bearer
 * token from session state. It opens a channel through HttpConnect, makes one authorized call and
 * shuts the channel down. Outcomes come back to the Add and List actions as msg and Status query
 * values, which those actions copy into TempData. The RpcException handlers all map
 * PermissionDenied, Unknown and Unauthenticated to matching Error actions and send every other
 * status to a fallback redirect.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Mvc;
using SOLRITRA.Utility.Models;
using SOLRITRA.Web.Utility;

namespace SOLRITRA.Web.Controllers
{
    /// <summary>
    /// Actions share no per-request state apart from session values and ViewBag, so each action can
    /// be called on its own in any order once a session holds an access token.
    /// </summary>
    public class AccountsController : Controller
    {
        /// <summary>
        /// A single HttpConnect per controller instance; each action asks it for a fresh channel
        /// through Initial and never reuses that channel after shutting it down.
        /// </summary>
        HttpConnect httpConnect = new HttpConnect();
        /// <summary>
        /// Returns the stored access token or throws; every gRPC call below runs it while building
        /// its Authorization header, so a missing token stops the call before anything is sent.
        /// </summary>
        private Object GetSessionData()
        {
            var value = this.HttpContext.Session.GetObject("accesstoken");
            // Side effect on every call: the refresh token is copied into ViewBag even when the
            // access token is missing, so views rendered after an RPC can read it.
            ViewBag.Refreshtoken = this.HttpContext.Session.GetObject("refreshtoken");
            if (value != null)
            {
                return value;
            }
            // RedirectException wraps a redirect to SignIn on Authentication; it is not an
            // RpcException, so none of the catch blocks in this controller handle it and it leaves
            // the action.
            throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
        }

        /// <summary>
        /// Shows the entry form for a unit; when uId is empty the RPC is skipped and an empty
        /// AccountsVM is rendered with nothing in ViewBag.result.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid uId)
        {
            AccountsVM accounts = new AccountsVM();

            // Maps the redirect message from other actions into the TempData slot of the same
            // name; any other msg, including null, leaves TempData untouched and Status is
            // dropped.
            switch (msg)
            {
                case "Success":
                    TempData["Success"] = Status;
                    break;
                case "Update":
                    TempData["Update"] = Status;
                    break;
                case "Delete":
                    TempData["Delete"] = Status;
                    break;
                case "Invalid":
                    TempData["Invalid"] = Status;
                    break;
            }
            if (uId != Guid.Empty)
            {
                try
                {
                    // The channel is disposed at scope end by using, so it is released even when
                    // the call throws before ShutdownAsync is reached.
                    using var channel = httpConnect.Initial();
                    var findaccountsById = new RpcAccounts.RpcAccountsClient(channel);
                    var input = new UnitAccountsRequest { UnitId = uId.ToString() };
                    var headers = new Metadata();
                    // Header text is "Bearer " followed by the session value's string form, so an
                    // object stored as the token must print as the raw token.
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    // The unit id travels as the Guid's default string form, for example
                    // 00000000-0000-0000-0000-000000000001.
                    var result = await findaccountsById.GetUnitAccountsByIdAsync(input, headers: headers);
                    await channel.ShutdownAsync();

                    // A reply can arrive without an RpcException and still carry an Error; only a
                    // null Error counts as success and exposes the reply to the view.
                    if (result.Error is null)
                    {
                        ViewBag.result = result;
                    }
                    else
                    {
                        // Errors in the reply go to User List with msg Invalid, so the message
                        // shows there and not on this form.
                        return RedirectToAction("List", "User", new { msg = "Invalid", Status = result.Error.Message });
                    }
                }
                catch (RpcException ex)
                {
                    // The three status codes checked first each get their own Error action; the
                    // Status text is Detail followed by the code name in brackets, for example
                    // "denied (PermissionDenied)".
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                    // Any other code is reported as Invalid with a suffix; Detail "timeout" with
                    // DeadlineExceeded gives "timeout (DeadlineExceeded) Internal Server Error.".
                    return RedirectToAction("List", "User", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
            return View(accounts);
        }

        /// <summary>
        /// One form post serves both create and edit: an empty AccountsId means a new entry, any
        /// other value updates the existing one.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Add(AccountsVM accountsVM)
        {
            // Sets the sidebar state flags for the view; they are lost on the redirects below and
            // only reach a view that renders in this request.
            ViewBag.ATabExpand = "is-expanded";
            ViewBag.AMenuActiveA = "active";

            // Session user and residence ids may be absent; the request builders below turn a null
            // into an empty string and leave rejecting it to the server.
            var loggedInUserId = this.HttpContext.Session.GetObject("id");
            var residenceId = this.HttpContext.Session.GetObject("residenceId");
            try
            {
                if (accountsVM.AccountsId == Guid.Empty)
                {
                    // Repeat and SendDate fall back to "0" when the form left them null, so the
                    // request never carries a null in those string fields.
                    var request = new AccountsRequest
                    {
                        CreatedByUserId = loggedInUserId?.ToString() ?? "",
                        ResidenceId = residenceId?.ToString() ?? "",
                        FeeTitle = accountsVM.FeeTitle,
                        Fees = accountsVM.Fees,
                        Description = accountsVM.Description,
                        Repeat = accountsVM.Repeat != null ? accountsVM.Repeat : "0",
                        SendDate = accountsVM.SendDate != null ? accountsVM.SendDate : "0",
                        UnitId = accountsVM.UnitId.ToString(),
                        PaymentStatus = accountsVM.PaymentStatus,
                        PaymentFor = accountsVM.PaymentFor,
                    };

                    // The whole uploaded proof file is buffered in memory and copied into a
                    // ByteString, so its size is limited only by what the request pipeline
                    // accepted; no file means no proof bytes are sent.
                    if (accountsVM.PaymentProof != null)
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            await accountsVM.PaymentProof.CopyToAsync(memoryStream);
                            request.PaymentProof = Google.Protobuf.ByteString.CopyFrom(memoryStream.ToArray());
                        }
                    }
                    // The channel opens only after the upload is read, so a slow file read does
                    // not hold a channel open.
                    using var channel = httpConnect.Initial();
                    var addAccounts = new RpcAccounts.RpcAccountsClient(channel);
                    var headers = new Metadata();
                    // A missing access token throws here, after the proof has been read but before
                    // the insert call is made.
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await addAccounts.InsertAccountsAsync(request, headers);
                    await channel.ShutdownAsync();

                    // After a successful insert the user goes back to the same unit's Add form,
                    // where the msg switch shows the server's Response as a Success notice.
                    if (reply.IsOk)
                    {
                        var Status = reply.Response;
                        return RedirectToAction("Add", new { msg = "Success", Status = Status, uId = accountsVM.UnitId.ToString() });
                    }
                    else
                    {
                        var Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;
                        // A failed insert reports "(Error :" plus the code text, ".) " and the
                        // server message, and goes to List; the uId route value is passed along
                        // but List does not take it.
                        return RedirectToAction("List", new { msg = "Invalid", Status = Status, uId = accountsVM.UnitId.ToString() });
                    }
                }
                else
                {
                    // The update request carries only the id, author and editable fee fields;
                    // residence, unit, repeat, send date, payment-for and proof are not sent, so
                    // this path cannot change them.
                    var request = new AccountsRequest
                    {
                        AccountsId = accountsVM.AccountsId.ToString(),
                        CreatedByUserId = loggedInUserId?.ToString() ?? "",
                        FeeTitle = accountsVM.FeeTitle,
                        Fees = accountsVM.Fees,
                        Description = accountsVM.Description,
                        PaymentStatus = accountsVM.PaymentStatus,
                    };
                    using var channel = httpConnect.Initial();
                    var updateAccounts = new RpcAccounts.RpcAccountsClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await updateAccounts.UpdateAccountsAsync(request, headers);
                    await channel.ShutdownAsync();

                    if (reply.IsOk)
                    {
                        var Status = reply.Response;
                        // Update outcomes swap targets with insert: success goes to List and
                        // failure back to Add for the unit.
                        return RedirectToAction("List", new { msg = "Update", Status = Status, uId = accountsVM.UnitId.ToString() });
                    }
                    else
                    {
                        var Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;
                        return RedirectToAction("Add", new { msg = "Invalid", Status = Status, uId = accountsVM.UnitId.ToString() });
                    }
                }
            }
            catch (RpcException ex)
            {
                // Same status-code mapping as the GET Add; it also covers RPC failures from both
                // the insert and update branches.
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                // The fallback for unhandled codes points at the Add action of the Technician
                // controller.
                return RedirectToAction("Add", "Technician", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }
        }

        /// <summary>
        /// Sends only the account id and the admin verification status; the empty residents list
        /// adds nothing to UsersList.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> AdminUpdatestatus(AccountsVM accountsVM)
        {

            var residents = new List<UserRequest>();

            ViewBag.ATabExpand = "is-expanded";
            ViewBag.AMenuActiveA = "active";
            try
            {
                // AdminpaymentStatus comes from VerifiedAdminStatus in the posted form, and no
                // other account field is included in the request.
                var request = new AccountsRequest
                {
                    AccountsId = accountsVM.AccountsId.ToString(),
                    AdminpaymentStatus = accountsVM.VerifiedAdminStatus
                };
                request.UsersList.AddRange(residents);

                using var channel = httpConnect.Initial();
                var updateAccounts = new RpcAccounts.RpcAccountsClient(channel);
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                // The admin status call uses its own RPC, AdminStatusUpdateAccounts, and not the
                // regular StatusUpdateAccounts used by Updatestatus.
                var reply = await updateAccounts.AdminStatusUpdateAccountsAsync(request, headers);
                await channel.ShutdownAsync();

                if (reply.IsOk)
                {
                    var Status = reply.Response;
                    // Both outcomes land on AccountList, which reads msg and Status but takes no
                    // uId parameter, so that route value adds nothing there.
                    return RedirectToAction("AccountList", new { msg = "Update", Status = Status, uId = accountsVM.UnitId.ToString() });
                }
                else
                {
                    var Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;
                    return RedirectToAction("AccountList", new { msg = "Invalid", Status = Status, uId = accountsVM.UnitId.ToString() });
                }
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                return RedirectToAction("Add", "Technician", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }
        }

        /// <summary>
        /// Posts a status change for one account of a unit, identified by the unit id and account
        /// id; the server decides the new status.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Updatestatus(AccountsVM accountsVM)
        {
            ViewBag.ATabExpand = "is-expanded";
            ViewBag.AMenuActiveA = "active";

            var users = new List<UserRequest>();
            try
            {
                // An unbound Guid gives Guid.Empty, which is sent as its zero string form and not
                // left out.
                var request = new AccountsRequest
                {
                    UnitId = accountsVM.UnitId.ToString(),
                    AccountsId = accountsVM.AccountsId.ToString()
                };
                request.UsersList.AddRange(users);

                using var channel = httpConnect.Initial();
                var updateAccounts = new RpcAccounts.RpcAccountsClient(channel);
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await updateAccounts.StatusUpdateAccountsAsync(request, headers);
                await channel.ShutdownAsync();

                if (reply.IsOk)
                {
                    var Status = reply.Response;
                    // Success and failure both return to the unit's Add form, and only the msg
                    // value tells them apart.
                    return RedirectToAction("Add", new { msg = "Update", Status = Status, uId = accountsVM.UnitId.ToString() });
                }
                else
                {
                    var Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;
                    return RedirectToAction("Add", new { msg = "Invalid", Status = Status, uId = accountsVM.UnitId.ToString() });
                }
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                return RedirectToAction("Add", "Technician", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }
        }

        /// <summary>
        /// Lists all accounts for the residence in session; the reply object goes straight to
        /// ViewBag and the view gets no model.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> AccountList(string msg, string Status)
        {
            ViewBag.ATabExpand = "is-expanded";
            ViewBag.AMenuActiveAL = "active";
            switch (msg)
            {
                case "Success":
                    TempData["Success"] = Status;
                    break;
                case "Update":
                    TempData["Update"] = Status;
                    break;
                case "Delete":
                    TempData["Delete"] = Status;
                    break;
                case "Invalid":
                    TempData["Invalid"] = Status;
                    break;
            }
            // Read before the try, so only channel and RPC failures reach the catch below.
            var residenceId = this.HttpContext.Session.GetObject("residenceId");
            try
            {
                using var channel = httpConnect.Initial();


                var allAccounts = new RpcAccounts.RpcAccountsClient(channel);
                // With no residence id in session, an empty ResidenceId is sent and the server
                // decides what that matches.
                var input = new ResidenceAccountsLookupModel { ResidenceId = residenceId?.ToString() ?? "" };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                // This uses GetUnitAllAccounts; List below uses GetAllAccounts with date and
                // payment filters.
                var accountsList = await allAccounts.GetUnitAllAccountsAsync(input, headers: headers);
                await channel.ShutdownAsync();

                ViewBag.accountsList = accountsList;
                return View();
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                return RedirectToAction("List", "Technician", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }

        }
        /// <summary>
        /// Filtered listing; FromDate and ToDate bind to default(DateTime) when absent from the
        /// query, and the enum filters bind to their zero values when absent.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status, DateTime FromDate, DateTime ToDate, SOLRITRA.Utility.Models.Enum.Bill PaymentFor, SOLRITRA.Utility.Models.PaymentStatus PaymentStatus)
        {
            ViewBag.ATabExpand = "is-expanded";
            ViewBag.AMenuActiveL = "active";
            switch (msg)
            {
                case "Success":
                    TempData["Success"] = Status;
                    break;
                case "Update":
                    TempData["Update"] = Status;
                    break;
                case "Delete":
                    TempData["Delete"] = Status;
                    break;
                case "Invalid":
                    TempData["Invalid"] = Status;
                    break;
            }
            var residenceId = this.HttpContext.Session.GetObject("residenceId");
            try
            {
                AccountsVM accountsVM = new AccountsVM();

                accountsVM.FromDate = FromDate;
                accountsVM.ToDate = ToDate;
                // Year 1 marks an unbound DateTime, whose default is 0001-01-01, so the form shows
                // today's date instead of the minimum date.
                if (FromDate.Year == 1)
                {
                    accountsVM.FromDate = DateTime.Now;
                }

                if (ToDate.Year == 1)
                {
                    accountsVM.ToDate = DateTime.Now;
                }
                using var channel = httpConnect.Initial();
                var allAccounts = new RpcAccounts.RpcAccountsClient(channel);
                // The lookup formats the bound FromDate and ToDate as received, in the current
                // culture's default DateTime format, so an omitted date is sent as the default
                // value's text and not as the substituted date; DateCreated and DateModified carry
                // the from and to bounds.
                var input = new ResidenceAccountsLookupModel
                {
                    DateCreated = FromDate.ToString(),
                    DateModified = ToDate.ToString(),
                    ResidenceId = residenceId?.ToString() ?? "",
                    PaymentFor = PaymentFor,
                    PaymentStatus = PaymentStatus,
                };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var accountsList = await allAccounts.GetAllAccountsAsync(input, headers: headers);
                await channel.ShutdownAsync();

                ViewBag.accountsList = accountsList;
                // The chosen filters are copied back onto the model so the filter controls keep
                // their selection when the page is rendered.
                accountsVM.PaymentFor = PaymentFor;
                accountsVM.PaymentStatus = PaymentStatus;


                return View(accountsVM);
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                return RedirectToAction("List", "Technician", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }
        }

        /// <summary>
        /// Needs a valid antiforgery token with the post; a request without one is rejected before
        /// this body runs.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteAccounts(Guid aId)
        {
            try
            {
                using var channel = httpConnect.Initial();
                var DeleteById = new RpcAccounts.RpcAccountsClient(channel);
                var input = new AccountsLookupModel { AccountsId = aId.ToString() };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                // Deletion uses the same lookup shape as the other id-based calls, with the
                // account id as a Guid string.
                var reply = await DeleteById.DeleteAccountsAsync(input, headers: headers);
                await channel.ShutdownAsync();

                if (reply.IsOk)
                {
                    var Status = reply.Response;
                    // Both outcomes return to List without filters, so it reloads with today's
                    // date shown and default enum filters.
                    return RedirectToAction("List", new { msg = "Delete", Status = Status });
                }
                else
                {
                    var Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;
                    return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                }
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                return RedirectToAction("List", "Technician", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });

            }
        }

        /// <summary>
        /// Loads the residence's sold units for display; unlike the other actions, an RPC failure
        /// still renders this view and does not redirect.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> ViewSoldUnit()
        {
            ViewBag.ATabExpand = "is-expanded";
            ViewBag.UnMenuActiveUL = "active";
            try
            {
                var residenceId = this.HttpContext.Session.GetObject("residenceId");
                using var channel = httpConnect.Initial();

                var getUnitsById = new RpcUnit.RpcUnitClient(channel);
                var data = new ResidentUnitListLookupModel();
                // The session's residence id is passed in the ResidentId field of the unit lookup.
                data.ResidentId = residenceId?.ToString() ?? "";
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var units = await getUnitsById.GetSoldUnitListAsync(data, headers: headers);
                await channel.ShutdownAsync();
                ViewBag.unitInfo = units;
            }
            catch (RpcException ex)
            {
                // On failure ViewBag.unitInfo holds the status code's name as a string and not a
                // reply object, so the view must cope with either type.
                ViewBag.unitInfo = ex.Status.StatusCode.ToString();
            }
            return View();
        }

    }
}
