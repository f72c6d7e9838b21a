/*
 * Lists, creates, edits and deletes committee records for the residence stored in the user's
 * session, by calling a gRPC committee service. Each action opens a fresh channel from HttpConnect
 * and adds a bearer token taken from the session through GetSessionData. It then makes one
 * RpcCommiteeClient call, shuts the channel down and either renders a view or redirects. Redirects
 * carry a msg tag and a Status text, which the GET Add and List actions turn into a TempData entry
 * for display. Any RpcException is mapped by status code to an Error action, or else sent back to
 * a committee page.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using SOLRITRA.Utility.Models.Commitee;
using SOLRITRA.Web.Models;
using SOLRITRA.Web.Utility;
using static SOLRITRA.Web.RpcCommitee;

namespace SOLRITRA.Web.Controllers
{
    /// <summary>
    /// All actions share one pattern: open a channel, build the Authorization header, call the
    /// service, shut the channel down and then branch on the reply.
    /// </summary>
    public class CommiteeController : Controller
    {
        /// <summary>
        /// Each action calls Initial() on this field to get its own channel, and shuts that channel
        /// down itself once the call returns.
        /// </summary>
        private HttpConnect httpConnect = new HttpConnect();
        /// <summary>
        /// Copies the refresh token into ViewBag as a side effect, so a view rendered afterwards
        /// can read it. When no access token is in the session, it throws a RedirectException that
        /// wraps a redirect to SignIn. That exception is not an RpcException, so the catch blocks
        /// in the actions do not handle it, and it leaves the action after the using block has
        /// disposed the channel.
        /// </summary>
        private object GetSessionData()
        {
            object accessToken = HttpContext.Session.GetObject("accesstoken");
            ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");
            if (accessToken != null)
            {
                return accessToken;
            }
            else
            {
                throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
            }
        }

        /// <summary>
        /// Serves both the blank create form and the edit form. cId selects which one, and
        /// msg/Status carry a result message from a previous redirect.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid cId)
        {
            CommiteeVM CommiteeVM = new CommiteeVM();

            // Open the Tabexpand in Side Menu
            ViewBag.COMTabExpand = "is-expanded";
            ViewBag.COMMenuActiveA = "active";

            if (msg != null)
            {    
                // The msg tag picks the TempData key and Status becomes its text. For example, msg
                // "Update" with Status "Saved" sets TempData["Update"] to "Saved". A tag not
                // listed here is ignored, so no message is shown.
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
                    default:

                        break;
                }
            }

            // Guid.Empty, the default when no cId is bound, means a new record, so the empty view
            // model is returned unchanged.
            if (cId != Guid.Empty)
            {
                try
                {
                    using (var channel = httpConnect.Initial())
                    {
                        // The session's residence is copied into the view model only when the
                        // lookup succeeds.
                        var residenceId = HttpContext.Session.GetObject("residenceId");

                        var findCommiteeById = new RpcCommiteeClient(channel);
                        var input = new CommiteeLookupModel
                        {
                            CommiteeId = cId.ToString(),
                        };

                        var headers = new Grpc.Core.Metadata();
                        // The token is read here, after the channel is opened, so a missing token
                        // aborts the action before any RPC is sent.
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");

                        var Commitee = await findCommiteeById.GetCommiteeByIdAsync(input, headers);
                        // The reply is already in memory, so the channel can be closed before its
                        // fields are read.
                        await channel.ShutdownAsync();
                        // The service reports business failures in the reply's Error field rather
                        // than by throwing. A null Error is the only success case.
                        if (Commitee.Error == null)
                        {
                            CommiteeVM.CommiteeId = Guid.Parse(Commitee.CommiteeId);
                            CommiteeVM.ResidenceId = Guid.Parse(residenceId.ToString());
                            CommiteeVM.Name = Commitee.Name;
                            CommiteeVM.Unit = Commitee.Unit;
                            CommiteeVM.Position = Commitee.Position;
                            CommiteeVM.ContactNumber = Commitee.ContactNumber;
                        }
                        else
                        {
                            // A lookup failure leaves the form and shows the service's message on
                            // the list page under the Invalid tag.
                            return RedirectToAction("List", "Commitee", new { msg = "Invalid", Status = Commitee.Error.Message });
                        }

                    }
                }
                catch (Grpc.Core.RpcException ex)
                {
                    // Only these three status codes get dedicated error pages. Their Status text
                    // reads as the detail followed by the code in parentheses, for example "token
                    // expired (Unauthenticated)".
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    {
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                    }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    {
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                    }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    {
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                    }

                    // Every other status code, such as DeadlineExceeded, returns to the list with
                    // " Internal Server Error." appended to the detail and code.
                    return RedirectToAction("List", "Commitee", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ") Internal Server Error." });
                }
            }
            // Either the blank model or the model loaded from the service reaches the form.
            return View(CommiteeVM);
        }

        /// <summary>
        /// Saves the posted form. A CommiteeId of Guid.Empty inserts a new record, and any other
        /// value updates that record.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Add(CommiteeVM CommiteeVM)
        {
            // Open the Tabexpand and sidemenu in Side Menu
            ViewBag.CTabExpand = "is-expanded";
            ViewBag.CMenuActiveA = "active";

            var userId = HttpContext.Session.GetObject("id");
            // The residence comes from the session, not from the posted form, so a record is
            // always saved against the signed-in user's residence.
            var residenceId = HttpContext.Session.GetObject("residenceId");
            try
            {
                if (CommiteeVM.CommiteeId == Guid.Empty)
                {
                    // ResidenceId becomes an empty string when the session holds no residence,
                    // because the request field is a string.
                    var CommiteeRequest = new CommiteeRequest
                    {
                        Name = CommiteeVM.Name,
                        Unit = CommiteeVM.Unit,
                        Position = CommiteeVM.Position,
                        ContactNumber = CommiteeVM.ContactNumber,
                        ResidenceId = residenceId?.ToString() ?? "",
                    };
                    using (var channel = httpConnect.Initial())
                    {
                        var addCommitee = new RpcCommiteeClient(channel);

                        var headers = new Grpc.Core.Metadata();
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");

                        var reply = await addCommitee.InsertCommiteeAsync(CommiteeRequest, headers);
                        await channel.ShutdownAsync();

                        if (reply.IsOk)
                        {
                            var Status = reply.Response;
                            // After a successful insert the user returns to a fresh Add form with
                            // a Success message, ready to enter the next member.
                            return RedirectToAction("Add", new { msg = "Success", Status = Status });
                        }
                        else
                        {
                            // The error text combines the code and the message. For example, code
                            // 5 with message "Duplicate" gives "(Error :5.) Duplicate".
                            var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                            // A failed insert shows its error on the list page, not on the form.
                            return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                        }
                    }
                }
                else
                {
                    // The update request carries the existing id as a string. Apart from that, it
                    // is built the same way as the insert request.
                    var CommiteeRequest = new CommiteeRequest
                    {
                        CommiteeId = CommiteeVM.CommiteeId.ToString(),
                        Name = CommiteeVM.Name,
                        Unit = CommiteeVM.Unit,
                        Position = CommiteeVM.Position,
                        ContactNumber = CommiteeVM.ContactNumber,
                        ResidenceId = residenceId?.ToString() ?? ""
                    };
                    
                    using (var channel = httpConnect.Initial())
                    {
                        var updateCommitee = new RpcCommiteeClient(channel);

                        var headers = new Grpc.Core.Metadata();
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");

                        var reply = await updateCommitee.UpdateCommiteeAsync(CommiteeRequest, headers);
                        await channel.ShutdownAsync();

                        if (reply.IsOk)
                        {
                            var Status = reply.Response;
                                // A successful update goes to the list under the Update tag.
                                return RedirectToAction("List", new { msg = "Update", Status = Status });
                        }
                        else
                        {
                            var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                            // This redirect passes no cId, so the Add form it reaches is the blank
                            // create form, not the record that failed to update.
                            return RedirectToAction("Add", new { msg = "Invalid", Status = Status });
                        }
                    }
                }               
            }
            catch (Grpc.Core.RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                }
                // Statuses without a dedicated page send the user back to the Add form.
                return RedirectToAction("Add", "Commitee", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ") Internal Server Error." });
            }    
        }

        /// <summary>
        /// Fetches every committee record for the session's residence and passes the reply to the
        /// view through ViewBag.CommiteeList, not as the view model.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status)
        {
            // Open the Tabexpand in Side Menu
            ViewBag.COMTabExpand = "is-expanded";
            ViewBag.COMMenuActiveL = "active";

            if (msg != null)
            {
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
                    default:
                        break;
                }
            }

            // A missing residence becomes an empty string in the lookup below, and the service
            // decides what that returns.
            var residenceId = HttpContext.Session.GetObject("residenceId");
            try
            {
                
                    using (var channel = httpConnect.Initial())
                    {
                        var allCommitee = new RpcCommiteeClient(channel);
                        var input = new ResCommiteeLookupModel
                        {
                            ResidenceId = residenceId?.ToString() ?? "",
                        };
                        var headers = new Grpc.Core.Metadata();
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");

                        var CommiteeList = await allCommitee.GetAllCommiteesAsync(input, headers);
                        await channel.ShutdownAsync();

                        // The view reads the whole reply object from ViewBag, so the view and the
                        // reply type must agree.
                        ViewBag.CommiteeList = CommiteeList;

                        // The view is returned inside the using block, so the channel is disposed
                        // after the result has been built.
                        return View();
                    }
                
            }
            catch (Grpc.Core.RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                }
                // Unlike the other actions, the fallback goes to the Unknown error page instead of
                // back to List, because a redirect to List would repeat the same failing call.
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ") Internal Server Error." });
            }
            
        }

        /// <summary>
        /// Deletion accepts only a POST with a valid antiforgery token. Both outcomes end on the
        /// list page, and msg tells the list which message to show.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteCommitee(Guid cId)
        {
            try
            {
                using (var channel = httpConnect.Initial())
                {
                    var DeleteById = new RpcCommiteeClient(channel);
                    var input = new CommiteeLookupModel
                    {
                        CommiteeId = cId.ToString(),
                    };
                    var headers = new Grpc.Core.Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");

                    // The reply uses the same IsOk/Response/Error shape as the insert and update
                    // replies.
                    var reply = await DeleteById.DeleteCommiteeAsync(input, headers);
                    await channel.ShutdownAsync();

                    if (reply.IsOk)
                    {
                        var Status = reply.Response;
                        // The Delete tag lets the list show the service's confirmation text.
                        return RedirectToAction("List", new { msg = "Delete", Status = Status });
                    }
                    else
                    {
                        var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                        return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                    }
                }
            }
            catch (Grpc.Core.RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ")" });
                }
                // For any other status code, the error is shown on the list page under the Invalid
                // tag.
                return RedirectToAction("List", "Commitee", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ") Internal Server Error." });
            }
        }
    }
}
