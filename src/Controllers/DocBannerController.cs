/*
 * Serves the admin pages for doc banners by forwarding each request to a gRPC RpcDocBanner service
 * and turning its replies into views, file downloads or redirects. Every action opens its own
 * channel from HttpConnect, adds the session's access token as a Bearer Authorization header,
 * makes one call and shuts the channel down. Results travel between actions as msg and Status
 * query values: a redirect to Add or List carries them, and those GET actions copy Status into the
 * TempData slot named by msg. RpcException status codes map to Error controller actions, and an
 * access token must be in session before any call, or the user is sent to sign-in.
 */
using Microsoft.AspNetCore.Mvc;
using SOLRITRA.Web.Utility;
using Grpc.Core;
using SOLRITRA.Web.Models;
using Microsoft.AspNetCore.Http;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using SOLRITRA.Utility.Models;
using Google.Protobuf;
using System;
using System.IO;
using System.Threading.Tasks;

namespace SOLRITRA.Web.Controllers
{
    /// <summary>
    /// Holds no user data in fields; the token and residence are read from session on each request.
    /// </summary>
    public class DocBannerController : Controller
    {
        /// <summary>
        /// One helper per controller instance; each action calls Initial() for a fresh channel and
        /// disposes it through using, so no channel is shared between actions.
        /// </summary>
        private HttpConnect httpConnect = new HttpConnect();

        /// <summary>
        /// Returns the session's access token for the Bearer header, and copies the refresh token
        /// into ViewBag whether or not the access token exists. When the access token is missing it
        /// throws RedirectException carrying a redirect to Authentication/SignIn; that is not an
        /// RpcException, so the catch blocks in the actions don't handle it and it leaves the
        /// action.
        /// </summary>
        private object GetSessionData()
        {
            var accessToken = HttpContext.Session.GetObject("accesstoken");
            ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");
            if (accessToken != null)
            { return accessToken; }
            else
            { throw new RedirectException(RedirectToAction("SignIn", "Authentication")); }
        }
        /// <summary>
        /// Shows the add/edit form. With dbId empty, which is also the bound value when the query
        /// lacks it, the form starts blank; otherwise the banner is fetched and fills the view
        /// model, so the POST below takes its update branch.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid dbId)
        {
            DocBannerVM docBannerVM = new DocBannerVM();
            // Set to the CSS class strings "is-expanded" and "active"; List sets DBMenuActiveL
            // rather than DBMenuActiveA.
            ViewBag.DBTabExpand = "is-expanded";
            ViewBag.DBMenuActiveA = "active";

            // Turns the msg/Status pair from a redirect into a TempData entry keyed by msg, e.g.
            // msg=Update&Status=Saved gives TempData["Update"] = "Saved". Any other msg, such as
            // the "Error" sent with Error redirects, is ignored.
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


            if (dbId != Guid.Empty)
            {
                try
                {
                    // GetSessionData runs later inside this try, after the channel is opened; if
                    // it throws, the using still disposes the channel.
                    using var channel = httpConnect.Initial();
                    var findDocBannerById = new RpcDocBanner.RpcDocBannerClient(channel);
                    var input = new DocBannerLookupModel()
                    {
                        DocBannerId = dbId.ToString(),
                    };
                    Metadata headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var docBanner = await findDocBannerById.GetDocBannerByIdAsync(input, headers);
                    await channel.ShutdownAsync();
                    // An Error in the reply means the service reported a failure without raising
                    // an RpcException; the user goes to List with the message as an Invalid
                    // notice.
                    if (docBanner.Error == null)
                    {
                        // Guid.Parse throws FormatException if the returned id is not a GUID, and
                        // only RpcException is caught here.
                        docBannerVM.DocBannerId = Guid.Parse(docBanner.DocBannerId);
                        docBannerVM.Title = docBanner.Title;
                        docBannerVM.Description = docBanner.Description;
                        docBannerVM.DocBannerType = docBanner.DocBannerType;
                    }
                    else
                    {
                        return RedirectToAction("List", "DocBanner", new { msg = "Invalid", Status = docBanner.Error.Message });
                    }
                }
                catch (RpcException ex)
                {
                    // Failure mapping repeated in every action: PermissionDenied, Unknown and
                    // Unauthenticated go to the Error action of the same name with Status set to
                    // detail plus code, e.g. "token expired (Unauthenticated)". Any other code
                    // here goes back to List with " Internal Server Error." appended, e.g. "not
                    // found (NotFound) Internal Server Error."
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied) { return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown) { return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated) { return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                    else { return RedirectToAction("List", "DocBanner", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." }); }
                }
            }
            return View(docBannerVM);
        }
        /// <summary>
        /// Saves the form. An empty DocBannerId means insert and anything else means update; both
        /// branches build a DocBannerRequest, attach uploaded files the same way and make a single
        /// gRPC call.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Add(DocBannerVM docBannerVM)
        {
            ViewBag.DBTabExpand = "is-expanded";
            ViewBag.DBMenuActiveA = "active";

            // When no residence is in session the request gets an empty string instead of null,
            // because Google.Protobuf string fields throw on null assignment.
            object? residenceId = HttpContext.Session.GetObject("residenceId");
            //__________________If DocBannerId equals Empty Start_____________//
            if (docBannerVM.DocBannerId == Guid.Empty)
            {
                var request = new DocBannerRequest
                {
                    Title = docBannerVM.Title,
                    Description = docBannerVM.Description,
                    DocBannerType = docBannerVM.DocBannerType,
                    ResidenceId = residenceId?.ToString() ?? "",
                };
                //__________________DocBannerDocs Null Check Start_______________//
                if (docBannerVM.DocBannerDocs is not null)
                {
                    // Each uploaded file becomes one DocBannerDocsModel; a null collection and an
                    // empty one both send no files.
                    foreach (var formFile in docBannerVM.DocBannerDocs)
                    {
                        var file = new DocBannerDocsModel
                        {
                            FileName = formFile.FileName,
                            FileType = formFile.ContentType
                        };

                        // The whole file is buffered in memory, and ByteString.CopyFrom copies the
                        // array once more, so memory per request grows with total upload size.
                        using (var fs = new MemoryStream())
                        {
                            await formFile.CopyToAsync(fs);
                            file.File = ByteString.CopyFrom(fs.ToArray());
                        }
                        request.DocBannerDocs.Add(file);
                    }
                }
                //__________________DocBannerDocs Null Check End_______________//

                #region Connection
                try
                {
                    using var channel = httpConnect.Initial();
                    var InsertDocBanner = new RpcDocBanner.RpcDocBannerClient(channel);
                    Metadata headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await InsertDocBanner.InsertDocBannerAsync(request, headers);
                    await channel.ShutdownAsync();

                    // Insert success returns to a blank Add form with a Success notice; a
                    // service-reported failure goes to List with an Invalid notice.
                    if (reply.IsOk)
                    {
                        string Status = reply.Response;
                        return RedirectToAction("Add", new { msg = "Success", Status = Status });
                    }
                    else
                    {
                        // With Code 3 and Message "Title required" this gives "(Error :3.) Title
                        // required".
                        string Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                        return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                    }
                }
                catch (RpcException ex)
                {
                    // Same mapping as in the GET Add action, except that the fallback returns to
                    // Add instead of List.
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied) { return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown) { return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated) { return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                    else { return RedirectToAction("Add", "DocBanner", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." }); }
                }
                #endregion Connection
            }
            //__________________If DocBannerId equals Empty End_____________//
            else
            {
                // The update request carries the existing id; unlike the insert branch it sets no
                // ResidenceId, so that field keeps its protobuf default.
                var request = new DocBannerRequest
                {
                    DocBannerId = docBannerVM.DocBannerId.ToString(),
                    Title = docBannerVM.Title,
                    Description = docBannerVM.Description,
                    DocBannerType = docBannerVM.DocBannerType,
                };
                //__________________DocBannerDocs Null Check Start_______________//
                if (docBannerVM.DocBannerDocs is not null)
                {
                    // Only files uploaded in this submission are added to the request.
                    foreach (var formFile in docBannerVM.DocBannerDocs)
                    {
                        var file = new DocBannerDocsModel
                        {
                            FileName = formFile.FileName,
                            FileType = formFile.ContentType
                        };

                        using (var fs = new MemoryStream())
                        {
                            await formFile.CopyToAsync(fs);
                            file.File = ByteString.CopyFrom(fs.ToArray());
                        }
                        request.DocBannerDocs.Add(file);
                    }
                }
                //__________________DocBannerDocs Null Check End_______________//

                #region Connection
                try
                {
                    using var channel = httpConnect.Initial();
                    var UpdateDocBanner = new RpcDocBanner.RpcDocBannerClient(channel);
                    Metadata headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await UpdateDocBanner.UpdateDocBannerAsync(request, headers);
                    await channel.ShutdownAsync();

                    // Update success goes to List with an Update notice; failure goes back to Add,
                    // and since that redirect carries no dbId the form opens blank rather than on
                    // the banner being edited.
                    if (reply.IsOk)
                    {
                        string Status = reply.Response;
                        return RedirectToAction("List", new { msg = "Update", Status = Status });
                    }
                    else
                    {
                        string Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                        return RedirectToAction("Add", new { msg = "Invalid", Status = Status });
                    }
                }
                catch (RpcException ex)
                {
                    // Fallback here also returns to Add.
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied) { return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown) { return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated) { return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                    else { return RedirectToAction("Add", "DocBanner", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." }); }
                }
                #endregion Connection
            }
        }
        /// <summary>
        /// Lists the banners for the session's residence, passing the whole gRPC reply to the view
        /// through ViewBag.docBannerList.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status)
        {
            ViewBag.DBTabExpand = "is-expanded";
            ViewBag.DBMenuActiveL = "active";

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
            // A missing residence becomes an empty string in the lookup, for the same protobuf
            // null rule as in the POST Add action.
            object? residenceId = HttpContext.Session.GetObject("residenceId");
            try
            {
                using var channel = httpConnect.Initial();
                var GetAllDocBanners = new RpcDocBanner.RpcDocBannerClient(channel);
                var input = new ResDocBannerLookupModel()
                {
                    ResidenceId = residenceId?.ToString() ?? ""
                };
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var docBannerList = await GetAllDocBanners.GetAllDocBannersAsync(input, headers);
                await channel.ShutdownAsync();

                ViewBag.docBannerList = docBannerList;
                return View();
            }
            catch (RpcException ex)
            {
                // Here the fallback goes to Error/Unknown instead of List, because a redirect to
                // List would rerun this same call.
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied) { return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown) { return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated) { return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                else { return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." }); }
            }
        }
        /// <summary>
        /// Downloads one stored document by id, returning its bytes with the stored content type
        /// and using the stored file name as the download name.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetDocumentById(Guid id)
        {
            try
            {
                using var channel = httpConnect.Initial();
                var FindDocById = new RpcDocBanner.RpcDocBannerClient(channel);
                var input = new DocBannerDocLookupModel()
                {
                    DocBannerDocId = id.ToString()
                };
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var docBannerDoc = await FindDocById.GetDocBannerDocByIdAsync(input, headers);
                await channel.ShutdownAsync();
                // On a service-reported error the user goes to List with the message as an Invalid
                // notice.
                if (docBannerDoc.Error == null)
                {

                    // ToByteArray copies the protobuf bytes into a new array for the file result.
                    return File(docBannerDoc.File.ToByteArray(), docBannerDoc.FileType, docBannerDoc.FileName);
                }
                else { return RedirectToAction("List", "DocBanner", new { msg = "Invalid", Status = docBannerDoc?.Error?.Message }); }
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied) { return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown) { return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated) { return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                else { return RedirectToAction("List", "DocBanner", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." }); }
            }
        }
        /// <summary>
        /// Deletes a banner by id from a form post; the antiforgery attribute rejects posts without
        /// a valid token before this body runs.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteDocBanner(Guid dbId)
        {
            try
            {
                using var channel = httpConnect.Initial();
                var DeleteById = new RpcDocBanner.RpcDocBannerClient(channel);
                var input = new DocBannerLookupModel()
                {
                    DocBannerId = dbId.ToString()
                };
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await DeleteById.DeleteDocBannerAsync(input, headers);
                await channel.ShutdownAsync();
                // Both outcomes go to List, with a Delete notice on success or an Invalid one
                // carrying "(Error :code.) message".
                if (reply.IsOk)
                {
                    string Status = reply.Response;
                    return RedirectToAction("List", new { msg = "Delete", Status = Status });
                }
                else
                {
                    string Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                    return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                }
            }
            catch (RpcException ex)
            {
                // Fallback goes to List with an Invalid notice, like the other non-List actions.
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied) { return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown) { return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated) { return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" }); }
                else { return RedirectToAction("List", "DocBanner", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." }); }
            }
        }
    }
}
