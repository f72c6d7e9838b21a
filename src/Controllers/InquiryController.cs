/*
 * Serves the pages for listing, viewing, creating, updating and deleting inquiries by forwarding
 * each request to a remote RpcInquiry gRPC service. Every action opens its own channel from
 * httpConnect, attaches a bearer token read from session by GetSessionData, makes one call, shuts
 * the channel down, and then renders a view or redirects. Outcome text travels between actions as
 * the msg and Status route values, which the GET actions copy into TempData for the next view.
 * gRPC failures are mapped by status code to Error pages or back to an inquiry page with an
 * "Invalid" message.
 */
using Google.Protobuf;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SOLRITRA.Utility.Models;
using SOLRITRA.Utility.Models.Inquiry;
using SOLRITRA.Web.Models;
using SOLRITRA.Web.Utility;

namespace SOLRITRA.Web.Controllers;

public class InquiryController : Controller
{
    /// <summary>
    /// Shared by all actions; each call to Initial yields a fresh channel that the action disposes
    /// through its using declaration, including on exception paths.
    /// </summary>
    private HttpConnect httpConnect = new HttpConnect();
    [HttpGet]
    public async Task<IActionResult> Add(string msg, string Status, Guid cId)
    {
        // Stays empty when cId is Guid.Empty, so the same view serves as a blank form for a new
        // inquiry.
        var InquiryVM = new InquiryVM();
        ViewBag.EnTabExpand = "is-expanded";
        ViewBag.EnMenuActiveA = "active";
        // Turns a redirect's msg and Status into a TempData entry keyed by msg, e.g. msg "Update"
        // with Status "Saved" sets TempData["Update"] to "Saved"; an unrecognised or null msg sets
        // nothing.
        switch(msg)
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
        if (cId != Guid.Empty)
        {
            try
            {
                using var channel = httpConnect.Initial();
                var findInquiryById = new RpcInquiry.RpcInquiryClient(channel);
                var input = new InquiryLookupModel()
                {
                    InquiryId = cId.ToString(),
                };
                var headers = new Metadata();
                // GetSessionData runs after the channel is opened, so if it throws for a missing
                // token the using declaration still disposes the channel.
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var Inquiry = await findInquiryById.GetInquiryByIdAsync(input, headers);
                await channel.ShutdownAsync();

                // A null Error marks success; service fields are mapped onto the view model with
                // Subject becoming Question and Message becoming Answer.
                if (Inquiry.Error == null)
                {
                    InquiryVM.InquiryId = Guid.Parse(Inquiry.InquiryId);
                    InquiryVM.Question = Inquiry.Subject;
                    InquiryVM.Answer = Inquiry.Message;
                    InquiryVM.Status = Inquiry.Status;
                }
                else
                {
                    // Only RpcException is caught below, so service-reported errors are handled
                    // here by sending the user to the list with the error text.
                    return RedirectToAction("List", "Inquiry", new { msg = "Invalid", Status = Inquiry.Error.Message });
                }
            }
            catch (RpcException ex)
            {
                // PermissionDenied, Unknown and Unauthenticated each go to the Error action of the
                // same name; any other code returns to the list with a message such as "Timed out
                // (DeadlineExceeded) Internal Server Error."
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else
                return RedirectToAction("List", "Inquiry", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }   
        }
        return View(InquiryVM);
    }

    [HttpPost]
    public async Task<IActionResult> Add(InquiryVM InquiryVM)
    {
        ViewBag.CTabExpand = "is-expanded";
        ViewBag.CMenuActiveA = "active";
        // The id session value is read but not used by either branch below.
        var id = HttpContext.Session.GetObject("id");
        var residenceId = HttpContext.Session.GetObject("residenceId");
        try
        {
            // A non-empty InquiryId from the posted form selects an update of that inquiry;
            // Guid.Empty selects an insert.
            if (InquiryVM.InquiryId != Guid.Empty)
            {
                var input = new InquiryRequest()
                {
                    InquiryId = InquiryVM.InquiryId.ToString(),
                    Subject = InquiryVM.Question,
                    Message = InquiryVM.Answer,
                    Status = InquiryVM.Status,
                };
                using var channel = httpConnect.Initial();
                var updateInquiry = new RpcInquiry.RpcInquiryClient(channel);
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await updateInquiry.UpdateInquiryAsync(input, headers);
                await channel.ShutdownAsync();
            
                // On success the user lands on the list with an "Update" message; on failure they
                // are sent back to a blank Add form, since no cId is passed.
                if (reply.IsOk)
                {
                    var Status = reply.Response;
                        return RedirectToAction("List", new { msg = "Update", Status = Status });
                }
                else
                {
                    // Builds text such as "(Error :404.) Not found" from the service's error code
                    // and message.
                    var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                        return RedirectToAction("Add", new { msg = "Invalid", Status = Status });
                }
            }
            else
            {
                // A new inquiry carries no InquiryId, always gets StatusModel.Finished regardless
                // of the posted Status, and is tied to the session's residence, or to an empty
                // string when the session has none.
                var input = new InquiryRequest()
                {
                    Subject = InquiryVM.Question,
                    Message = InquiryVM.Answer,
                    Status = StatusModel.Finished,
                    ResidenceId = residenceId?.ToString() ?? ""
                };
                using var channel = httpConnect.Initial();
                var insertInquiry = new RpcInquiry.RpcInquiryClient(channel);
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await insertInquiry.InsertInquiryAsync(input, headers);
                await channel.ShutdownAsync();
            
                if (reply.IsOk)
                {
                    var Status = reply.Response;
                        // After a successful insert the user returns to a blank Add form with a
                        // "Success" message, while an insert failure goes to the list instead.
                        return RedirectToAction("Add", new { msg = "Success", Status = Status});
                }
                else
                {
                    var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                        return RedirectToAction("List", new { msg = "Invalid", Status = Status});
                }
            }
        }
        catch (RpcException ex)
        {
            if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else
                return RedirectToAction("Add", "Inquiry", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
        }
    }

    [HttpGet]
    public async Task<IActionResult> List(string msg, string Status)
    {
        ViewBag.EnTabExpand = "is-expanded";
        ViewBag.EnMenuActiveL = "active";
        switch(msg)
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
        
        // The residence in session scopes which inquiries are requested; with no value in session
        // an empty string is sent.
        var residenceId = HttpContext.Session.GetObject("residenceId");
        try
        {
            using var channel = httpConnect.Initial();
            var allInquiry = new RpcInquiry.RpcInquiryClient(channel);
            var input = new ResInquiryLookupModel()
            {
                ResidenceId = residenceId?.ToString() ?? "",
            };
            var headers = new Metadata();
            headers.Add("Authorization", $"Bearer {GetSessionData()}");
            var InquiryList = await allInquiry.GetAllInquirysAsync(input, headers);
            await channel.ShutdownAsync();
            // The raw service reply goes to the view through ViewBag rather than as a model, so
            // View is called without one.
            ViewBag.InquiryList = InquiryList;
            return View();
        }
        catch (RpcException ex)
        {
            if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
        }
    }

    /// <summary>
    /// Requires a valid anti-forgery token with the posted cId; every outcome returns to the list,
    /// labelled "Delete" on success or "Invalid" otherwise.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteInquiry(Guid cId)
    {
        try
        {
            using var channel = httpConnect.Initial();
            var DeleteById = new RpcInquiry.RpcInquiryClient(channel);
            var input = new InquiryLookupModel()
            {
                InquiryId = cId.ToString(),
            };
            var headers = new Metadata();
            headers.Add("Authorization", $"Bearer {GetSessionData()}");
            var reply = await DeleteById.DeleteInquiryAsync(input, headers);
            await channel.ShutdownAsync();

            if (reply.IsOk)
            {
                var Status = reply.Response;
                return RedirectToAction("List", new { msg = "Delete", Status = Status });
            }
            else
            {
                var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                return RedirectToAction("List", new { msg = "Invalid", Status = Status});
            }

        }
        catch (RpcException ex)
        {
            if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            else
                return RedirectToAction("List", "Inquiry", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
        }
    }

    /// <summary>
    /// Returns the session access token for the Authorization header and also copies the refresh
    /// token into ViewBag as a side effect for the rendered view.
    /// </summary>
    private object GetSessionData()
    {
        var accessToken = HttpContext.Session.GetObject("accesstoken");
        ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");
        // When no access token is in session, a RedirectException carrying a redirect to
        // Authentication/SignIn is thrown instead of returning, which ends the calling action
        // before its gRPC request is sent.
        return accessToken == null ? throw new RedirectException(RedirectToAction("SignIn", "Authentication")) : accessToken;
    }
}
