/*
 * Serves the technician pages of the web front end by turning form posts and query values into
 * gRPC calls on the RpcTechnician and RpcUser services, then turning the replies into views, file
 * downloads or redirects. Every action opens its own channel from httpConnect, sends the session
 * access token from GetSessionData as a Bearer header, makes one or two calls and shuts the
 * channel down. Outcomes pass between actions as msg and Status route values, which Add and List
 * copy into TempData under the key named by msg. RpcException codes PermissionDenied, Unknown and
 * Unauthenticated lead to matching Error actions, and any other code leads back to a technician
 * page with the detail text.
 */
using Google.Protobuf;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SOLRITRA.Utility.Models;
using SOLRITRA.Utility.Models.Enum;
using SOLRITRA.Web.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SOLRITRA.Web.Controllers
{
    /// <summary>
    /// Holds no state of its own beyond the connection helper, so each action builds its gRPC
    /// client, headers and request from scratch and depends only on its parameters and the session.
    /// </summary>
    public class TechnicianController : Controller
    {
        /// <summary>
        /// One HttpConnect per controller instance, and ASP.NET Core creates controllers per
        /// request by default, so each action's Initial() call yields a channel that belongs to
        /// that action alone.
        /// </summary>
        private readonly HttpConnect httpConnect = new HttpConnect();
        /// <summary>
        /// Returns the access token used in every Authorization header, and as a side effect puts
        /// the refresh token in ViewBag for the rendered view. Callers invoke it while building
        /// headers, so a missing token stops the action before any gRPC call is sent.
        /// </summary>
        private object GetSessionData()
        {
            object accessToken = HttpContext.Session.GetObject("accesstoken");
            ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");
            // The throw expression raises RedirectException carrying a redirect to
            // Authentication/SignIn. The actions here catch only RpcException, so this exception
            // always leaves the action uncaught.
            return (accessToken == null) ? throw new RedirectException(RedirectToAction("SignIn", "Authentication")) : accessToken;
        }
        /// <summary>
        /// Renders the create/edit form. With tId empty the form is blank, for adding a technician;
        /// otherwise the technician is loaded and the form is filled for editing. msg and Status
        /// come from redirects issued by the other actions.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid tId)
        {
            TechnicianVM technicianVM = new TechnicianVM();
            // These ViewBag flags only mark the sidebar menu entry as open and active; they must
            // be set before any return that renders a view.
            ViewBag.TTabExpand = "is-expanded";
            ViewBag.TMenuActiveA = "active";
            if (msg != null)
            {
                // Copies Status into TempData under the key that matches msg, so the view can show
                // the matching banner. Any other msg value is ignored and no banner is shown.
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
            }

            //User list
            try
            {
                // The user list fills the technician-user picker. A failure here is stored in
                // ViewBag instead of ending the action, so the form still renders without the
                // list.
                using var channel = httpConnect.Initial();
                var getAllUsers = new RpcUser.RpcUserClient(channel);
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                Empty reqUsr = new Empty { };
                // The RpcUser service takes an empty protobuf message, and the call returns every
                // user in one reply.
                var responseUsers = await getAllUsers.GetAllUsersAsync(reqUsr, headers);
                await channel.ShutdownAsync();
                ViewBag.usersList = responseUsers;
            }
            catch (RpcException ex)
            {
                ViewBag.userLists = ex.Status.StatusCode;
            }
            //User list

            if (tId != Guid.Empty)
            {
                // Runs only for an edit. The RpcTechnician lookup takes the id as text inside
                // TechnicianLookupModel.
                try
                {
                    using var channel = httpConnect.Initial();
                    var Client = new RpcTechnician.RpcTechnicianClient(channel);
                    var request = new TechnicianLookupModel { TechnicianId = tId.ToString() };
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    TechnicianRequest Reply = await Client.GetTechnicianByIdAsync(request, headers);
                    await channel.ShutdownAsync();
                    // A reply without an Error submessage counts as success; protobuf leaves an
                    // unset message field null. With an Error set, the user is sent to the list
                    // with the server's message instead of the form.
                    if (Reply.Error == null)
                    {
                        // Guid.Parse throws FormatException for a malformed id. The RpcException
                        // handler below does not catch that exception.
                        technicianVM.TechnicianId = Guid.Parse(Reply.TechnicianId);
                        technicianVM.TechnicianName = Reply.TechnicianName;
                        technicianVM.JobTitle = Reply.JobTitle;
                        technicianVM.Description = Reply.Description;
                        technicianVM.TechStatus = Reply.Status;
                        technicianVM.Priorities = Reply.Priorities;
                        // Existing documents go to the view separately, since the view model's
                        // TechnicianDocs holds uploaded files, not stored ones.
                        ViewBag.Docs = Reply.TechnicianDocs;
                    }
                    else
                    {
                        return RedirectToAction("List", "Technician", new { msg = "Invalid", Status = Reply.Error.Message });
                    }
                }
                catch (RpcException ex)
                {
                    // Maps the gRPC status to a page. For example, detail "timeout" with code
                    // Unavailable takes the default branch and redirects to List with Status
                    // "timeout (Unavailable) Internal Server Error."
                    switch (ex.Status.StatusCode)
                    {
                        case Grpc.Core.StatusCode.PermissionDenied:
                            return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                        case Grpc.Core.StatusCode.Unknown:
                            return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                        case Grpc.Core.StatusCode.Unauthenticated:
                            return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                        default:
                            return RedirectToAction("List", "Technician", new { msg = "Invalid", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode}) Internal Server Error." });
                    }
                }
            }
            return View(technicianVM);
        }
        /// <summary>
        /// Handles both create and update from the same form. An empty TechnicianId means insert;
        /// any other id means update of that technician.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Add(TechnicianVM technicianVM)
        {
            try
            {
                ViewBag.TTabExpand = "is-expanded";
                ViewBag.TMenuActiveA = "active";
                // The session "id" value becomes ManagementId. The ?? "" fallback matters because
                // protobuf string setters throw on null, so a missing session id still yields a
                // request with an empty string.
                object? managementId = HttpContext.Session.GetObject("id");
                if (technicianVM.TechnicianId == Guid.Empty)
                {
                    //insert
                    TechnicianRequest Insert = new TechnicianRequest
                    {
                        TechnicianUserId = technicianVM.TechnicianUserId,
                        ManagementId = managementId?.ToString() ?? "",
                        JobTitle = technicianVM.JobTitle,
                        Description = technicianVM.Description,
                        Status = technicianVM.TechStatus,
                        Priorities = technicianVM.Priorities,
                    };
                    // Each uploaded IFormFile is read fully into memory and copied into a
                    // ByteString, so the whole upload is held in process memory before the single
                    // gRPC call. A null collection means no files were posted, and the request
                    // then carries no documents.
                    if (technicianVM.TechnicianDocs != null)
                    {
                        foreach (var file in technicianVM.TechnicianDocs)
                        {
                            TechnicianDocsModel fileModel = new TechnicianDocsModel
                            {
                                FileName = file.FileName,
                                FileType = file.ContentType
                            };
                            using MemoryStream memoryStream = new MemoryStream();
                            await file.CopyToAsync(memoryStream);
                            fileModel.File = ByteString.CopyFrom(memoryStream.ToArray());
                            // TechnicianDocs is a repeated protobuf field. Add appends, so files
                            // keep their upload order.
                            Insert.TechnicianDocs.Add(fileModel);
                        }
                    }
                    // The channel opens only after all files are read. A failure while copying an
                    // upload happens before any network call.
                    using var channel = httpConnect.Initial();
                    var Client = new RpcTechnician.RpcTechnicianClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    TechnicianResponse Reply = await Client.InsertTechnicianAsync(Insert, headers);
                    await channel.ShutdownAsync();
                    // On success, the user is sent back to a blank Add form with the server's text
                    // as the Success banner. On failure, the text combines code and message; for
                    // example, Code 404 and Message "Not found" give "(Error :404.) Not found",
                    // shown on the list.
                    if (Reply.IsOk)
                    {
                        string Status = Reply.Response;
                        return RedirectToAction("Add", new { msg = "Success", Status });
                    }
                    else
                    {
                        // Reply.Error is read without a null check, so this branch assumes the
                        // server always sets Error when IsOk is false.
                        string Status = "(Error :" + Reply.Error.Code + ".) " + Reply.Error.Message;
                        return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                    }
                }
                else
                {
                    //Edit
                    TechnicianRequest Update = new TechnicianRequest
                    {
                        TechnicianId = technicianVM.TechnicianId.ToString(),
                        TechnicianUserId = technicianVM.TechnicianUserId,
                        ManagementId = managementId?.ToString() ?? "",
                        JobTitle = technicianVM.JobTitle,
                        Description = technicianVM.Description,
                        Status = technicianVM.TechStatus,
                        Priorities = technicianVM.Priorities,
                    };
                    // Same file packing as the insert path. Files posted during an edit are sent
                    // with the update request alongside the changed fields.
                    if (technicianVM.TechnicianDocs != null)
                    {
                        foreach (var file in technicianVM.TechnicianDocs)
                        {
                            TechnicianDocsModel fileModel = new TechnicianDocsModel
                            {
                                FileName = file.FileName,
                                FileType = file.ContentType
                            };
                            using MemoryStream memoryStream = new MemoryStream();
                            await file.CopyToAsync(memoryStream);
                            fileModel.File = ByteString.CopyFrom(memoryStream.ToArray());
                            Update.TechnicianDocs.Add(fileModel);
                        }
                    }
                    using var channel = httpConnect.Initial();
                    var Client = new RpcTechnician.RpcTechnicianClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    // UpdateTechnicianAsync receives TechnicianId, which the insert request leaves
                    // unset. That id is the only field that tells the server which record to
                    // change.
                    TechnicianResponse Reply = await Client.UpdateTechnicianAsync(Update, headers);
                    await channel.ShutdownAsync();
                    // A successful update lands on the list with an Update banner. A failed one
                    // returns to Add with the combined "(Error :code.) message" text, and no tId
                    // is passed.
                    if (Reply.IsOk)
                    {
                        string Status = Reply.Response;
                        return RedirectToAction("List", new { msg = "Update", Status });
                    }
                    else
                    {
                        string Status = "(Error :" + Reply.Error.Code + ".) " + Reply.Error.Message;
                        return RedirectToAction("Add", new { msg = "Invalid", Status = Status });
                    }
                }      
            }
            catch (RpcException ex)
            {
                // Only RpcException is handled. Exceptions from file copying or from
                // GetSessionData leave the action uncaught.
                switch (ex.Status.StatusCode)
                {   case Grpc.Core.StatusCode.PermissionDenied:
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unknown:
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unauthenticated:
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    default:
                        return RedirectToAction("Add", "Technician", new { msg = "Invalid", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode}) Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Renders the technician list. Technicians are fetched only when byFilter is true;
        /// otherwise the page shows the filter form with an empty result. Filter values come from
        /// the query string and are echoed back through the view model so the form keeps them.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status, DateTime FromDate, DateTime ToDate, Guid TechnicianUserId, Priorities Priorities, Status TechStatus, bool byFilter)
        {
            // Created before the try blocks so the filter branch and the plain branch both return
            // the same model.
            TechnicianVM technician = new TechnicianVM();
            try
            {
                ViewBag.TTabExpand = "is-expanded";
                ViewBag.TMenuActiveL = "active";
                // Same msg-to-TempData mapping as Add, used for banners after the redirects from
                // create, update and delete.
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
                    }
                }

                //User list
                try
                {
                    using var channel = httpConnect.Initial();
                    var getAllUsers = new RpcUser.RpcUserClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    Empty reqUsr = new Empty { };
                    // Loads users for the filter's user picker. If this call fails, the view-model
                    // assignments below are skipped as well, so the form shows default filter
                    // values.
                    var responseUsers = await getAllUsers.GetAllUsersAsync(reqUsr, headers);
                    await channel.ShutdownAsync();
                    ViewBag.usersList = responseUsers;
                    technician.FromDate = FromDate;
                    technician.ToDate = ToDate;
                    // A DateTime that is absent from the query binds to its default, whose Year is
                    // 1. That value is replaced with the current time for display. For example, a
                    // first visit with no dates shows today in both date fields.
                    if (FromDate.Year == 1)
                    {
                        technician.FromDate = DateTime.Now;
                    }
                    if (ToDate.Year == 1){
                        technician.ToDate = DateTime.Now; 
                    }
                    technician.Priorities = Priorities;
                    technician.TechStatus = TechStatus;
                    // The Guid is stored in its text form because the view model and the protobuf
                    // request both hold user ids as strings.
                    technician.TechnicianUserId = TechnicianUserId.ToString();
                }
                catch (RpcException ex)
                {
                    ViewBag.userLists = ex.Status.StatusCode;
                }
                //User list

                if (byFilter) {
                    using var channel = httpConnect.Initial();
                    var technicianFilter = new RpcTechnician.RpcTechnicianClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    TechnicianRequest technicianRequest = new TechnicianRequest { };
                    technicianRequest.TechnicianUserId = TechnicianUserId.ToString();
                    technicianRequest.Status = TechStatus;
                    technicianRequest.Priorities = Priorities;
                    technicianRequest.DateCreated = FromDate.ToString();
                    technicianRequest.DateModified = ToDate.ToString();
                    // Any RpcException from this call skips to the outer handler, unlike the
                    // user-list call, which has its own catch.
                    TechniciansList techniciansList = await technicianFilter.GetAllTechniciansFilterAsync(technicianRequest, headers);
                    await channel.ShutdownAsync();
                    ViewBag.techniciansList = techniciansList;
                    return View(technician);
                }

                // Without byFilter, an empty TechniciansList is supplied so the view always finds
                // a list object and renders no rows.
                ViewBag.techniciansList = new TechniciansList();
                return View(technician);
            }
            catch (RpcException ex)
            {
                switch(ex.Status.StatusCode)
                {
                    case Grpc.Core.StatusCode.PermissionDenied:
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unknown:
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unauthenticated:
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    default:
                        return RedirectToAction("List", "Technician", new { msg = "Invalid", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode}) Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Downloads the technician's Proof bytes as a PNG named Proof.png. The content type and
        /// name are fixed here, whatever the stored bytes are.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetDocumentById(Guid id)
        {
            try
            {
                using var channel = httpConnect.Initial();
                var findTechnicianById = new RpcTechnician.RpcTechnicianClient(channel);
                var input = new TechnicianLookupModel { TechnicianId = id.ToString() };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                // This is the same lookup that Add uses for editing. Only the Proof field of the
                // reply is used.
                TechnicianRequest technician = await findTechnicianById.GetTechnicianByIdAsync(input, headers);
                await channel.ShutdownAsync();
                if (technician.Error == null)
                    return File(technician.Proof.ToByteArray(), "image/png", "Proof.png");
                else
                    return RedirectToAction("List", "Residence", new { msg = "Invalid", Status = technician?.Error?.Message });
            }
            catch (RpcException ex)
            {
                switch (ex.Status.StatusCode)
                {
                    case Grpc.Core.StatusCode.PermissionDenied:
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unknown:
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unauthenticated:
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    default:
                        return RedirectToAction("List", "Technician", new { msg = "Invalid", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode}) Internal Server Error." });
                }
            }
        }
        /// <summary>
        /// Streams one stored document with the file type and name the server reports. Having no
        /// HTTP-method attribute, this action answers requests of any verb.
        /// </summary>
        public async Task<IActionResult> ViewDocument(string id)
        {
            try
            {
                using var channel = httpConnect.Initial();
                var findDocById = new RpcTechnician.RpcTechnicianClient(channel);
                // The document id is sent in the TechnicianId field of the lookup model; the
                // service method, not the field name, decides which record it means.
                var input = new TechnicianLookupModel { TechnicianId = id };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                TechnicianDocsModel technicianDoc = await findDocById.ViewTechnicianByIdAsync(input, headers);
                await channel.ShutdownAsync();
                // The Error check comes before reading File, so bytes are only returned when the
                // server reported no error.
                if (technicianDoc.Error == null)
                    return File(technicianDoc.File.ToByteArray(), technicianDoc.FileType, technicianDoc.FileName);
                else
                    return RedirectToAction("List", "Technician", new { msg = "Invalid", Status = technicianDoc?.Error?.Message });
            }
            catch (RpcException ex)
            {
                switch (ex.Status.StatusCode)
                {
                    case Grpc.Core.StatusCode.PermissionDenied:
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unknown:
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unauthenticated:
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    default:
                        return RedirectToAction("List", "Residence", new { msg = "Invalid", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode}) Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Deletes a whole technician. It needs a POST with a valid antiforgery token, so a plain
        /// link or GET cannot trigger it.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteTechnician(Guid tId)
        {
            try
            {
                using var channel = httpConnect.Initial();
                var DeleteById = new RpcTechnician.RpcTechnicianClient(channel);
                var input = new TechnicianLookupModel { TechnicianId = tId.ToString()};
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                TechnicianResponse reply = await DeleteById.DeleteTechnicianAsync(input, headers);
                await channel.ShutdownAsync();

                // Both outcomes return to the list: the server's Response text as a Delete banner,
                // or "(Error :code.) message" as an Invalid banner.
                if (reply.IsOk)
                {
                    string Status = reply.Response;
                    return RedirectToAction("List", new { msg = "Delete", Status });
                }
                else
                {
                    string Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                    return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                }
            }
            catch (RpcException ex)
            {
                switch (ex.Status.StatusCode)
                {
                    case Grpc.Core.StatusCode.PermissionDenied:
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unknown:
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unauthenticated:
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    default:
                        return RedirectToAction("List", "Technician", new { msg = "Invalid", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode}) Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Removes one document while editing. tdId picks the document, and tId is carried only so
        /// the user returns to the edit form of the same technician.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteTechnicianDocument(Guid tdId, Guid tId)
        {
            try
            {
                using var channel = httpConnect.Initial();
                var DeleteById = new RpcTechnician.RpcTechnicianClient(channel);
                // As in ViewDocument, the document id goes into TechnicianId; tId is never sent to
                // the server.
                var input = new TechnicianLookupModel { TechnicianId = tdId.ToString() };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                TechnicianResponse reply = await DeleteById.DeleteTechnicianDocumentAsync(input, headers);
                await channel.ShutdownAsync();

                // Both branches pass tId back, so Add reloads the technician and shows its
                // remaining documents with the banner.
                if (reply.IsOk)
                {
                    string Status = reply.Response;
                    return RedirectToAction("Add", new { msg = "Delete", Status, tId = tId });
                }
                else
                {
                    string Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                    return RedirectToAction("Add", new { msg = "Invalid", Status = Status, tId = tId });
                }
            }
            catch (RpcException ex)
            {
                // The default branch goes to the list, not the edit form, so after an unexpected
                // gRPC status the user loses the edit context.
                switch (ex.Status.StatusCode)
                {
                    case Grpc.Core.StatusCode.PermissionDenied:
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unknown:
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    case Grpc.Core.StatusCode.Unauthenticated:
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                    default:
                        return RedirectToAction("List", "Technician", new { msg = "Invalid", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode}) Internal Server Error." });
                }
            }
        }
    }
}
