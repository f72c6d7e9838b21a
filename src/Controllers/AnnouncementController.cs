/*
 * Serves the announcement pages of a residence by turning each MVC request into one or more gRPC
 * calls and shaping the replies into views, JSON or file downloads. Every call follows the same
 * pattern: take a fresh channel from httpConnect, attach the session access token from
 * GetSessionData as a bearer header, await the call, then shut the channel down. The session
 * values residenceId and id scope and sign the requests, and a missing access token raises a
 * RedirectException toward sign-in before any call is sent. Outcomes pass between actions as the
 * redirect query values msg and Status, which Add and List copy into TempData under the key named
 * by msg. gRPC failures with PermissionDenied, Unknown or Unauthenticated go to the Error action
 * of the same name, and other codes fall back to List or Add with an Invalid message.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Google.Protobuf;
using Microsoft.AspNetCore.Mvc;
using SOLRITRA.Utility.Models;
using SOLRITRA.Web.Utility;
using static SOLRITRA.Web.RpcAnnouncement;
using static SOLRITRA.Web.RpcResidence;
using static SOLRITRA.Web.RpcUnit;
using static SOLRITRA.Web.RpcUser;

namespace SOLRITRA.Web.Controllers
{
    public class AnnouncementController : Controller
    {
        /// <summary>
        /// One HttpConnect is kept per controller instance. Each action asks it for a new channel
        /// through Initial and disposes that channel with using, so no channel is shared between
        /// calls.
        /// </summary>
        HttpConnect httpConnect = new();

        /// <summary>
        /// Returns the session access token that every action puts in its Authorization header.
        /// Callers build the header with this method before the RPC is awaited, so a missing token
        /// ends the action before any request is sent.
        /// </summary>
        private Object GetSessionData()
        {
            Object accessToken = HttpContext.Session.GetObject("accesstoken");
            // Runs on every call, so each action that authorizes a request also hands the refresh
            // token to its view through ViewBag.
            this.ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");

            // The RedirectException carries a redirect to SignIn on Authentication. It is not an
            // RpcException, so none of the catch blocks around the calls intercept it.
            if (accessToken == null)
                throw new RedirectException(RedirectToAction("SignIn", "Authentication"));

            return accessToken;
        }

        /// <summary>
        /// Renders the create/edit form in three steps: the residence's users, then the
        /// announcement when aId is given, then the residence for ViewBag.UnitList. A failure in
        /// the last two steps leaves the page by redirect, while a failure loading users only
        /// stores the status code in ViewBag and rendering continues.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid aId)
        {
            AnnouncementVM announcementVM = new AnnouncementVM();
            this.ViewBag.ANTabExpand = "is-expanded";
            this.ViewBag.ANMenuActiveA = "active";
            // msg picks the TempData key that receives Status, and an unknown or missing msg
            // stores nothing. For example, after a successful insert the redirect arrives with
            // msg=Success, so TempData["Success"] holds the service's reply text for this render.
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
            // The value is read without a check. When it is missing, the user lookup below sends
            // an empty ResidenceId.
            Object residenceId = HttpContext.Session.GetObject("residenceId");

            try
            {
                using GrpcChannel channel = httpConnect.Initial();
                RpcUserClient allUsers = new RpcUserClient(channel);
                // The ?? "" keeps null out of the protobuf string field, which rejects null
                // assignments.
                ResidenceUserLookupModel input = new() { ResidenceId = residenceId?.ToString() ?? "" };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                UsersList usersList = await allUsers.GetAllResidentUsersAsync(input, headers);
                await channel.ShutdownAsync();
                this.ViewBag.usersList = usersList;
            }
            catch (RpcException ex)
            {
                this.ViewBag.userLists = ex.Status.StatusCode;
            }

            // aId binds to Guid.Empty when it is absent from the query, so only a request that
            // names an announcement loads one for editing.
            if (aId != Guid.Empty)
            {
                try
                {
                    using GrpcChannel channel = httpConnect.Initial();
                    RpcAnnouncementClient findAnnouncementById = new RpcAnnouncementClient(channel);
                    AnnouncementLookupModel input = new() { AnnouncementId = aId.ToString() };
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    AnnouncementRequest announcement = await findAnnouncementById.GetAnnouncementByIdAsync(input, headers);
                    await channel.ShutdownAsync();

                    // Checking error status code
                    if (announcement.Error == null)
                    {
                        // new Guid throws FormatException if the service returns an id that is not
                        // a valid Guid. That exception is not caught by the RpcException handler.
                        announcementVM.AnnouncementId = new Guid(announcement.AnnouncementId);
                        announcementVM.Title = announcement.Title;
                        announcementVM.Description = announcement.Description;
                        // With an empty UserList, announcementVM.Users keeps its default and the
                        // form shows no preselected users.
                        if (announcement.UserList.Count != 0)
                        {
                            List<Guid> users = new List<Guid>();
                            foreach (UserRequestData item in announcement.UserList)
                            {
                                users.Add(new Guid(item.UserId));
                            }
                            announcementVM.Users = users;
                        }
                    }
                    // Invalid Request (Invalid InputData or DB NotFound)
                    else
                    {
                        // An error reported inside the reply, rather than as a gRPC status, sends
                        // the user back to the list with the service's message shown as Invalid.
                        return RedirectToAction("List", "Announcement", new { msg = "Invalid", Status = announcement.Error.Message });
                    }
                    
                }
                catch (RpcException ex)
                {
                    // Status joins the detail and the code name. For example, detail "Access
                    // denied" with PermissionDenied becomes "Access denied (PermissionDenied)".
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    {
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    {
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    {
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    }
                    else
                    {
                        // Any other code returns to the list with " Internal Server Error."
                        // appended. For example, "timeout" with DeadlineExceeded becomes "timeout
                        // (DeadlineExceeded) Internal Server Error.".
                        return RedirectToAction("List", "Announcement", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
                    }
                }
            }

            try
            {
                using (GrpcChannel channel = httpConnect.Initial())
                {
                    RpcResidenceClient findResidenceById = new RpcResidenceClient(channel);
                    // This lookup uses the same session residenceId as the user lookup above.
                    ResidenceLookupModel input = new() { ResidenceId = residenceId?.ToString() };
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    ResidenceRequest residence = await findResidenceById.GetResidenceByIdAsync(input, headers);
                    await channel.ShutdownAsync();
                    // The whole residence reply is handed to the view under the name UnitList.
                    this.ViewBag.UnitList = residence;
                }
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    return RedirectToAction("List", "Announcement", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
                }
            }

            // This point is reached on a new form, and on an edit whose announcement loaded
            // without error.
            return View(announcementVM);
        }

        /// <summary>
        /// Returns as JSON the sold units of the given building, each as an id and a display label.
        /// A missing token throws RedirectException here as in the other actions.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> AjaxMethod(string buildingId)
        {

            using GrpcChannel channel = httpConnect.Initial();
            RpcUnitClient allUnits = new RpcUnitClient(channel);
            UnitListLookupModel input = new() { BuildingId = buildingId };
            var headers = new Metadata();
            headers.Add("Authorization", $"Bearer {GetSessionData()}");
            UnitsList unitList = await allUnits.GetSoldUnitListByIdAsync(input, headers);
            await channel.ShutdownAsync();
            List<UnitVM> unitVMList = new();
            // When the service returns no items, the list stays empty and the result is an empty
            // JSON array.
            if (unitList.Items != null)
            {
                foreach (UnitRequest item in unitList.Items)
                {
                    UnitVM unitVM = new UnitVM();
                    unitVM.UnitId = new Guid(item.UnitId);
                    // The label joins prefix, floor and number with dashes. For example, prefix
                    // "A", floor 3 and number 12 give "A-3-12".
                    unitVM.UnitPrefix = item.UnitPrefix + "-" + item.UnitFloorNumber + "-" + item.UnitNumber;
                    unitVMList.Add(unitVM);
                }
            }
            return Json(unitVMList);
        }

        /// <summary>
        /// Handles the form post. Guid.Empty in AnnouncementId means a new announcement to insert,
        /// and any other value updates that announcement. Each branch ends in a redirect that
        /// carries msg and Status.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Add(AnnouncementVM announcementVM)
        {
            this.ViewBag.ANTabExpand = "is-expanded";
            this.ViewBag.ANMenuActiveA = "active";

            // The session id value becomes CreatedByUserId on insert. It is not used on update.
            Object Id = HttpContext.Session.GetObject("id");
            Object residenceId = HttpContext.Session.GetObject("residenceId");

            if (announcementVM.AnnouncementId == Guid.Empty)
            {
                // Only the insert carries the type, building, residence and creator. The update
                // request below sends a smaller set of fields.
                AnnouncementRequest announcementRequest = new AnnouncementRequest()
                {
                    Title = announcementVM.Title,
                    Description = announcementVM.Description,
                    AnnouncementType = announcementVM.AnnouncementType,
                    Building = announcementVM.Building.ToString(),
                    ResidenceId = residenceId?.ToString() ?? "",
                    CreatedByUserId = Id?.ToString() ?? "",
                };
                // Users carries the chosen unit's id as a string, or the string form of Guid.Empty
                // when no unit was chosen. List later filters on this same field by unit.
                if (announcementVM.Unit != Guid.Empty)
                {
                    announcementRequest.Users = announcementVM.Unit.ToString();
                }
                else
                {
                    announcementRequest.Users = Guid.Empty.ToString();
                }

                // File Sent from Client to API
                if (announcementVM?.AnnouncementDocs != null)
                {
                    // Each upload is buffered whole in memory and copied into the request, so the
                    // request grows with the total size of all attached files.
                    foreach (var file in announcementVM.AnnouncementDocs)
                    {
                        AnnouncementDocsModel announcementDocsModel = new()
                        {
                            FileName = file.FileName,
                            FileType = file.ContentType
                        };
                        using var memoryStream = new System.IO.MemoryStream();
                        await file.CopyToAsync(memoryStream);
                        // ToArray copies the buffer, and ByteString.CopyFrom copies it again into
                        // an immutable ByteString. The memory stream is disposed at the end of
                        // each iteration.
                        announcementDocsModel.File = Google.Protobuf.ByteString.CopyFrom(memoryStream.ToArray());
                        announcementRequest.AnnouncementDocs.Add(announcementDocsModel);
                    }
                }

                try
                {
                    using GrpcChannel channel = httpConnect.Initial();
                    RpcAnnouncementClient insertAnnouncement = new RpcAnnouncementClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    AnnouncementResponse reply = await insertAnnouncement.InsertAnnouncementAsync(announcementRequest, headers);
                    await channel.ShutdownAsync();
                    // IsOk decides the branch. When it is false, the code reads reply.Error for
                    // the code and message shown to the user.
                    if (reply.IsOk)
                    {
                        string Status = reply.Response;
                        // A successful insert returns to a blank Add form with msg=Success, so the
                        // new announcement's confirmation shows where the user can add another.
                        return RedirectToAction("Add", new { msg = "Success", Status = Status });
                    }
                    else
                    {
                        // For example, error code 3 with message "Not found" builds "(Error :3.)
                        // Not found".
                        string Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;
                        return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                    }
                }
                catch (RpcException ex)
                {
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    {
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    {
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    {
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    }
                    else
                    {
                        // Unlike the Add GET fallback, an unexpected code on insert returns to the
                        // Add form, not the list.
                        return RedirectToAction("Add", "Announcement", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
                    }
                }
            }
            else
            {
                // Only the id, title, description, residence and any new documents are sent. Type,
                // building, unit and creator are not part of the update request.
                AnnouncementRequest announcementRequest = new AnnouncementRequest()
                {
                    AnnouncementId = announcementVM.AnnouncementId.ToString(),
                    Title = announcementVM.Title,
                    Description = announcementVM.Description,
                    ResidenceId = residenceId?.ToString() ?? "",
                };

                // File Sent from Client to API
                if (announcementVM.AnnouncementDocs != null)
                {
                    foreach (var file in announcementVM.AnnouncementDocs)
                    {
                        AnnouncementDocsModel announcementDocsModel = new()
                        {
                            FileName = file.FileName,
                            FileType = file.ContentType
                        };
                        using var memoryStream = new System.IO.MemoryStream();
                        await file.CopyToAsync(memoryStream);
                        announcementDocsModel.File = Google.Protobuf.ByteString.CopyFrom(memoryStream.ToArray());
                        announcementRequest.AnnouncementDocs.Add(announcementDocsModel);
                    }
                }

                try
                {
                    using GrpcChannel channel = httpConnect.Initial();
                    RpcAnnouncementClient updateAnnouncement = new RpcAnnouncementClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    AnnouncementResponse reply = await updateAnnouncement.UpdateAnnouncementAsync(announcementRequest, headers);
                    await channel.ShutdownAsync();
                    if (reply.IsOk)
                    {
                        string Status = reply.Response;
                        // A successful update goes to the list with msg=Update. A failed update
                        // returns to Add with msg=Invalid and no aId, which opens an empty form.
                        return RedirectToAction("List", new { msg = "Update", Status = Status });
                    }
                    else
                    {
                        string Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;
                        return RedirectToAction("Add", new { msg = "Invalid", Status = Status });
                    }
                }
                catch (RpcException ex)
                {
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    {
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    {
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    {
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    }
                    else
                    {
                        return RedirectToAction("Add", "Announcement", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                    }
                }
            }
        }

        /// <summary>
        /// Shows all announcements of the session's residence. When byFilter is true, the list is
        /// narrowed locally after the full list arrives, and the filter values are echoed back into
        /// the model so the form keeps them.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status, DateTime FromDate, DateTime ToDate, Guid Building, Guid Unit, string ListStatus, bool byFilter)
        {
            this.ViewBag.ANTabExpand = "is-expanded";
            this.ViewBag.ANMenuActiveL = "active";

            // Same msg-to-TempData mapping as in Add, so redirects from Add, Update and Delete
            // display their outcome here.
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

            Object residenceId = HttpContext.Session.GetObject("residenceId");
            try
            {
                // This model is used only to return filter values to the form. Without byFilter it
                // reaches the view with default values.
                AnnouncementVM announcementVM = new AnnouncementVM();
                using GrpcChannel channel = httpConnect.Initial();
                RpcAnnouncementClient allAnnouncement = new RpcAnnouncementClient(channel);
                ResAnnouncementLookupModel input = new() { ResidenceId = residenceId?.ToString() ?? "" };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                AnnouncementsList AnnouncementList = await allAnnouncement.GetAllAnnouncementsAsync(input, headers);
                await channel.ShutdownAsync();
                // FromDate.Year == 1 marks a date that was not supplied, because an unbound
                // DateTime is DateTime.MinValue. Both bounds compare only the date part and are
                // inclusive, so with FromDate and ToDate on the same day an announcement created
                // at any hour of that day passes. DateCreated is parsed with DateTime.Parse for
                // every candidate.
                if (byFilter)
                {
                    // The service gives every announcement of the residence: the filter keeps those
                    // sent to the chosen building and unit on the chosen days. They carry no status.
                    AnnouncementList = new AnnouncementsList { Items = { AnnouncementList.Items.Where(a =>
                        (Building == Guid.Empty || a.Building == Building.ToString()) && (Unit == Guid.Empty || a.Users == Unit.ToString())
                        && (FromDate.Year == 1 || DateTime.Parse(a.DateCreated).Date >= FromDate.Date) && (ToDate.Year == 1 || DateTime.Parse(a.DateCreated).Date <= ToDate.Date)) } };
                    announcementVM.Building = Building;
                    announcementVM.Unit = Unit;
                    announcementVM.FromDate = FromDate;
                    announcementVM.ToDate = ToDate;
                }
                // The view reads the list from ViewBag, not from the model.
                this.ViewBag.AnnouncementList = AnnouncementList;
                return View(announcementVM);
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    // The fallback goes to the Error controller rather than to List, because
                    // redirecting to List would run this same failing call again.
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Streams one stored announcement document to the browser by its document id, using the
        /// file's own bytes, content type and name.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetDocumentById(Guid id)
        {
            try
            {
                using GrpcChannel channel = httpConnect.Initial();
                RpcAnnouncementClient findDocById = new RpcAnnouncementClient(channel);
                AnnouncementDocLookupModel input = new() { AnnouncementDocId = id.ToString() };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                AnnouncementDocsModel AnnouncementDoc = await findDocById.GetAnnouncementDocByIdAsync(input, headers);
                await channel.ShutdownAsync();

                // Checking error status code
                if (AnnouncementDoc.Error == null)
                {
                    // Passing the file name makes ASP.NET Core send it as a download attachment
                    // with that name.
                    return File(AnnouncementDoc.File.ToByteArray(), AnnouncementDoc.FileType, AnnouncementDoc.FileName);
                }
                // Invalid Request (Invalid InputData or DB NotFound)
                else
                {
                    // A document lookup that fails inside the reply returns to the list with the
                    // service's message shown as Invalid.
                    return RedirectToAction("List", "Announcement", new { msg = "Invalid", Status = AnnouncementDoc?.Error?.Message });
                }
            }
            catch (RpcException ex)
            {
                // Exception related to Server
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    return RedirectToAction("List", "Announcement", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Deletes one announcement. ValidateAntiForgeryToken rejects the post unless the request
        /// carries a valid antiforgery token from the rendered page.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteAnnouncement(Guid aId)
        {
            try
            {
                using GrpcChannel channel = httpConnect.Initial();
                RpcAnnouncementClient DeleteById = new RpcAnnouncementClient(channel);
                AnnouncementLookupModel input = new() { AnnouncementId = aId.ToString() };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                // The service's reply text becomes the Delete message on the list. An error in the
                // reply is shown on the list as Invalid.
                AnnouncementResponse reply = await DeleteById.DeleteAnnouncementAsync(input, headers);
                await channel.ShutdownAsync();
                if (reply.IsOk)
                {
                    string Status = reply.Response;
                    return RedirectToAction("List", new { msg = "Delete", Status = Status });
                }
                else
                {
                    string Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;
                    return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                }
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    // Every outcome of a delete, including unexpected status codes, ends on the
                    // list or an Error page, never on the Add form.
                    return RedirectToAction("List", "Announcement", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
                }
            }
        }
    }
}
