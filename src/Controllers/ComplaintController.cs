/*
 * Serves the complaint pages: the add and edit form, saving new or changed complaints, the
 * filtered list, a JSON list of units, document download and deletion. Each action opens a channel
 * with httpConnect.Initial(), builds a gRPC client on it, sends one request with a Bearer header
 * from GetSessionData, then shuts the channel down. Results pass between actions as redirects that
 * carry msg and Status in the query string. Add and List turn msg into a TempData entry of the
 * same name. Each action catches gRPC failures itself and maps the status code to an Error action
 * or back to a complaint page.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SOLRITRA.Utility.Models;
using SOLRITRA.Web.Utility;


namespace SOLRITRA.Web.Controllers
{
    public class ComplaintController : Controller
    {
        /// <summary>
        /// Created once per controller instance and shared by all its actions. Each Initial() call
        /// gives a new channel, and the action that opened it disposes it through a using
        /// declaration.
        /// </summary>
        private HttpConnect httpConnect = new HttpConnect();

        /// <summary>
        /// Returns the stored access token when the session has one; otherwise it throws, and the
        /// user is redirected to sign in. Callers put the returned object straight into the Bearer
        /// header text. It also copies the refresh token into ViewBag on every call.
        /// </summary>
        private object GetSessionData()
        {
            var accessToken = HttpContext.Session.GetObject("accesstoken");
            ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");
            if (accessToken != null)
            {
                return accessToken;
            }
            else
            {
                // RedirectException is not an RpcException, so the catch blocks in the actions
                // below do not handle it. Callers open a channel before they call this, and the
                // using declaration still disposes that channel as the exception leaves the
                // action.
                throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
            }
        }

        /// <summary>
        /// Shows the complaint form. A cId missing from the query binds to Guid.Empty, which gives
        /// a blank form. Any other id is fetched from the service and its fields fill the model.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid cId)
        {
            ComplaintVM ComplaintVM = new ComplaintVM();

            ViewBag.CTabExpand = "is-expanded";
            ViewBag.CMenuActiveA = "active";
            if (msg != null)
            {
                // Stores Status in TempData under a key named by msg, so msg=Update with Status
                // "Saved" puts "Saved" in TempData["Update"]. Any other msg value is ignored. List
                // uses the same switch.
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

            if (cId != Guid.Empty)
            {
                try
                {
                    using var channel = httpConnect.Initial();
                    var findById = new RpcComplaint.RpcComplaintClient(channel);
                    var input = new ComplaintLookupModel { ComplaintId = cId.ToString() };
                    var headers = new Metadata();
                    // Interpolation turns the stored token object into text, so a stored "abc"
                    // gives the header value "Bearer abc".
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await findById.GetComplaintByIdAsync(input, headers);
                    // The channel is shut down right after the single call. The using declaration
                    // then disposes it when the try block ends.
                    await channel.ShutdownAsync();
                    // A reply without an Error object counts as success. Any Error sends the user
                    // back to the complaint list.
                    if (reply.Error == null)
                    {
                        // Guid.Parse throws FormatException on a malformed id, and the
                        // RpcException handler below does not catch that.
                        ComplaintVM.ComplaintId = Guid.Parse(reply.ComplaintId);
                        ComplaintVM.Subject = reply.Subject;
                        ComplaintVM.Message = reply.Message;
                        ComplaintVM.Status = reply.Status;
                    }
                    else
                    {
                        return RedirectToAction("List", "Complaint", new { msg = "Invalid", Status = reply.Error.Message });
                    }
                }
                catch (RpcException e)
                {
                    // PermissionDenied, Unknown and Unauthenticated each go to the Error action of
                    // the same name, with Status built as Detail plus the code, for example "token
                    // expired (Unauthenticated)". Any other code returns to List as Invalid, with
                    // "Internal Server Error." added.
                    if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    {
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                    }
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    {
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                    }
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    {
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                    }
                    else
                    {
                        return RedirectToAction("List", "Complaint", new { msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode + ") Internal Server Error." });
                    }
                }
            }
            return View(ComplaintVM);
        }

        /// <summary>
        /// Saves the posted form. A ComplaintId of Guid.Empty means a new complaint and calls
        /// InsertComplaint. Any other id means an edit and calls UpdateComplaint. Both paths send
        /// every uploaded file in the same request.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Add(ComplaintVM ComplaintVM)
        {
            ViewBag.CTabExpand = "is-expanded";
            ViewBag.CMenuActiveA = "active";
            // Session id and residenceId are used only by the insert branch. The update request
            // leaves ResidenceId and UserId unset.
            var id = HttpContext.Session.GetObject("id");
            var residenceId = HttpContext.Session.GetObject("residenceId");

            try
            {
                if (ComplaintVM.ComplaintId == Guid.Empty)
                {
                    // A session value that is missing becomes an empty string, so these two
                    // request fields are never given null.
                    var input = new ComplaintRequest
                    {
                        Subject = ComplaintVM.Subject,
                        Message = ComplaintVM.Message,
                        Status = ComplaintVM.Status,
                        ResidenceId = residenceId != null ? residenceId.ToString() : "",
                        UserId = id != null ? id.ToString() : ""
                    };
                    // The null check lets a form with no files go through with an empty document
                    // list. Each file becomes one ComplaintDocsModel with its name, content type
                    // and bytes.
                    if (ComplaintVM.ComplaintDocs != null)
                    {
                        foreach (var file in ComplaintVM.ComplaintDocs)
                        {
                            var Docs = new ComplaintDocsModel
                            {
                                FileName = file.FileName,
                                FileType = file.ContentType
                            };
                            using (var stream = new MemoryStream())
                            {
                                await file.CopyToAsync(stream);
                                // CopyToAsync reads the whole upload into the MemoryStream, then
                                // ToArray and ByteString.CopyFrom each copy it. So every file is
                                // held in memory more than once during this step.
                                Docs.File = Google.Protobuf.ByteString.CopyFrom(stream.ToArray());
                            }
                            input.ComplaintDocs.Add(Docs);
                        }
                    }
                    using var channel = httpConnect.Initial();
                    var register = new RpcComplaint.RpcComplaintClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await register.InsertComplaintAsync(input, headers);
                    await channel.ShutdownAsync();
                    // IsOk alone decides the outcome. On failure the text is built from Error.Code
                    // and Error.Message, so code 3 with "Bad subject" gives "(Error :3.) Bad
                    // subject".
                    if (reply.IsOk == true)
                    {
                        var Status = reply.Response;
                        // After a successful insert the user comes back to a blank Add form that
                        // shows the Success message.
                        return RedirectToAction("Add", new { msg = "Success", Status = Status });
                    }
                    else
                    {
                        var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                        // A failed insert goes to List instead, with msg set to Invalid.
                        return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                    }
                }
                else
                {
                    // The edit request sends the id, subject, message and status. Files chosen
                    // during the edit travel in ComplaintDocs of the same request.
                    var input = new ComplaintRequest
                    {
                        ComplaintId = ComplaintVM.ComplaintId.ToString(),
                        Subject = ComplaintVM.Subject,
                        Message = ComplaintVM.Message,
                        Status = ComplaintVM.Status,
                    };

                    if (ComplaintVM.ComplaintDocs != null)
                    {
                        foreach (var file in ComplaintVM.ComplaintDocs)
                        {

                            var Docs = new ComplaintDocsModel
                            {
                                FileName = file.FileName,
                                FileType = file.ContentType
                            };
                            using (var stream = new MemoryStream())
                            {
                                await file.CopyToAsync(stream);
                                Docs.File = Google.Protobuf.ByteString.CopyFrom(stream.ToArray());
                            }
                            input.ComplaintDocs.Add(Docs);
                        }
                    }
                    using var channel = httpConnect.Initial();
                    var update = new RpcComplaint.RpcComplaintClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await update.UpdateComplaintAsync(input, headers);
                    await channel.ShutdownAsync();
                    if (reply.IsOk == true)
                    {
                        var Status = reply.Response;
                        // A successful update goes to List with msg set to Update.
                        return RedirectToAction("List", new { msg = "Update", Status = Status });
                    }
                    else
                    {
                        var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                        // A failed update redirects to Add without cId, so the form opens blank
                        // with the Invalid message.
                        return RedirectToAction("Add", new { msg = "Invalid", Status = Status });
                    }
                }
            }
            catch (RpcException e)
            {
                // Uses the same status mapping as the GET Add, but any other code returns to the
                // Add form rather than to List.
                if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else
                {
                    return RedirectToAction("Add", "Complaint", new { msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode + ") Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Builds the complaint list page. The residence is always loaded into ViewBag.UnitList,
        /// but complaints are loaded only when byFilter is true. Without the filter,
        /// ViewBag.ComplaintList stays an empty ComplaintsList, so the view still gets a list
        /// object.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status, DateTime FromDate, DateTime ToDate, Guid Building, Guid Unit, SOLRITRA.Utility.Models.Status ListStatus, bool byFilter)
        {
            ViewBag.CTabExpand = "is-expanded";
            ViewBag.CMenuActiveL = "active";
            var residenceId = HttpContext.Session.GetObject("residenceId");

            ComplaintVM complaintVM = new ComplaintVM();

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

            try
            {
                // A DateTime that was not bound from the query keeps its default value, whose year
                // is 1. The view model keeps the chosen dates and puts now in place of a missing
                // one; the filter request below still uses the bound values.
                complaintVM.FromDate = FromDate;
                complaintVM.ToDate = ToDate;
                if (FromDate.Year == 1)
                {
                    complaintVM.FromDate = DateTime.Now;
                }
                if (ToDate.Year == 1)
                {
                    complaintVM.ToDate = DateTime.Now;
                }


                // The first of two channels in this action. It is shut down after the residence
                // lookup, and a second channel is opened for the filter query.
                using var channel = httpConnect.Initial();
                var findById = new RpcResidence.RpcResidenceClient(channel);
                // With no residenceId in the session, an empty id is sent, and the service decides
                // how to answer.
                var inputres = new ResidenceLookupModel { ResidenceId = residenceId?.ToString() ?? "" };
                var headersres = new Metadata();
                headersres.Add("Authorization", $"Bearer {GetSessionData()}");
                var replyres = await findById.GetResidenceByIdAsync(inputres, headersres);
                await channel.ShutdownAsync();

                // The whole residence reply goes to the view, whatever the value of byFilter.
                ViewBag.UnitList = replyres;

                // Building and Unit are only copied back into the model so the page shows them.
                // The filter request below does not include them.
                complaintVM.Building = Building;
                complaintVM.Unit = Unit;
                complaintVM.ListStatus = ListStatus;

                ViewBag.ComplaintList = new ComplaintsList();
                if (byFilter == true)
                {
                    using var channelF = httpConnect.Initial();
                    var findlst = new RpcComplaint.RpcComplaintClient(channelF);
                    var filter = new ComplaintRequest();
                    // The dates are sent as text from DateTime.ToString(), which uses the current
                    // culture's format. The request puts them in its DateCreated and DateModified
                    // fields.
                    filter.DateCreated = FromDate.ToString();
                    filter.DateModified = ToDate.ToString();
                    filter.ResidenceId = residenceId?.ToString();
                    // The chosen status goes into the request unchanged, so its default enum value
                    // is sent when none was bound.
                    filter.Status = ListStatus;
                    var headersF = new Metadata();
                    headersF.Add("Authorization", $"Bearer {GetSessionData()}");
                    var replylst = await findlst.GetFiltterAllComplaintsAsync(filter, headersF);
                    await channelF.ShutdownAsync();
                    ViewBag.ComplaintList = replylst;
                }

                return View(complaintVM);
            }
            catch (RpcException e)
            {
                if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else
                {
                    // Here other codes go to Error/Unknown, because this action is itself the List
                    // target that the other handlers fall back to.
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ") Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Returns the sold units of a building as a JSON array of UnitVM. There is no catch block,
        /// so an RpcException or a missing-token exception is not handled inside this action.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> AjaxMethod(string buildingId)
        {
            using var channel = httpConnect.Initial();
            var allUnits = new RpcUnit.RpcUnitClient(channel);
            var input = new UnitListLookupModel { BuildingId = buildingId };
            var headers = new Metadata();
            headers.Add("Authorization", $"Bearer {GetSessionData()}");

            var unitList = await allUnits.GetSoldUnitListByIdAsync(input, headers);
            await channel.ShutdownAsync();

            List<UnitVM> unitVMList = new List<UnitVM>();
            if (unitList.Items != null)
            {
                foreach (var v in unitList.Items)
                {
                    var ve = new UnitVM();
                    // Guid.Parse throws on a malformed UnitId, and that stops the whole response.
                    ve.UnitId = Guid.Parse(v.UnitId);
                    // The display text joins three fields with hyphens, so prefix "B", floor 2 and
                    // number 7 give "B-2-7".
                    ve.UnitPrefix = v.UnitPrefix + "-" + v.UnitFloorNumber + "-" + v.UnitNumber;
                    unitVMList.Add(ve);
                }
            }
            // When no items come back, the result is an empty JSON array.
            return Json(unitVMList);
        }
        /// <summary>
        /// Fetches one complaint document by its id and returns its bytes as a file download.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetDocumentById(Guid id)
        {
            try
            {
                using var channel = httpConnect.Initial();
                var findDocById = new RpcComplaint.RpcComplaintClient(channel);
                var input = new ComplaintDocLookupModel { ComplaintDocId = id.ToString() };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var ComplaintDoc = await findDocById.GetComplaintDocByIdAsync(input, headers);
                await channel.ShutdownAsync();

                if (ComplaintDoc.Error == null)
                {
                    // The content type and file name are fixed as image/png and Proof.png. The
                    // document's own stored type is not read here.
                    return File(ComplaintDoc.File.ToByteArray(), "image/png", "Proof.png");
                }
                else
                {
                    // An Error in the reply sends the user to List with its message as an Invalid
                    // notice.
                    return RedirectToAction("List", "Complaint", new { msg = "Invalid", Status = ComplaintDoc?.Error?.Message });
                }
            }
            catch (RpcException e)
            {
                if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else
                {
                    return RedirectToAction("List", "Complaint", new { msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode + ") Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Deletion is reached through POST with the complaint id in the query. Guid.Empty is sent
        /// to the service as the all-zero GUID text.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteComplaint(Guid cId)
        {
            try
            {
                using var channel = httpConnect.Initial();
                var DeleteById = new RpcComplaint.RpcComplaintClient(channel);
                var input = new ComplaintLookupModel { ComplaintId = cId.ToString() };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await DeleteById.DeleteComplaintAsync(input, headers);
                await channel.ShutdownAsync();
                // Both outcomes return to List: Delete with the service's Response text on
                // success, or Invalid with the code and message text on failure.
                if (reply.IsOk == true)
                {
                    var Status = reply.Response;
                    return RedirectToAction("List", new { msg = "Delete", Status = Status });
                }
                else
                {
                    var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                    return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                }
            }
            catch (RpcException e)
            {
                // Uses the same status mapping as the other actions. Any other code returns to
                // List as Invalid.
                if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode + ")" });
                }
                else
                {
                    return RedirectToAction("List", "Complaint", new { msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode + ") Internal Server Error." });
                }
            }
        }
    }
}
