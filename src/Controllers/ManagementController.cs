/*
 * An ASP.NET Core MVC controller for management records: users can create, edit, list and delete
 * them and download their attached documents, and every step is forwarded to a gRPC management
 * service. Each action asks HttpConnect for a new channel, sends the session access token (read
 * through GetSessionData) as a Bearer header, makes one remote call and shuts the channel down. It
 * then either renders a view or redirects. Result messages travel as msg and Status route values,
 * which the GET Add and List actions copy into TempData. An RpcException with PermissionDenied,
 * Unknown or Unauthenticated goes to the matching Error action; any other code goes back to a
 * management page.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Mvc;
using SOLRITRA.Web.Utility;
using SOLRITRA.Utility.Models;

namespace SOLRITRA.Web.Controllers;

public class ManagementController : Controller
{
    /// <summary>
    /// One HttpConnect per controller instance; each action calls Initial() on it to get its own
    /// channel, which the using declaration disposes when the action ends.
    /// </summary>
    HttpConnect httpConnect = new HttpConnect();

    /// <summary>
    /// ManagementController Constructor
    /// </summary>
    public ManagementController()
    {

    }

    /// <summary>
    /// Get Session Data
    /// </summary>
    /// <returns></returns>
    private object GetSessionData()
    {
        // Reads the access token from session; as a side effect the refresh token is placed in
        // ViewBag, so any action that calls this method also exposes it to its view.
        var accessToken = HttpContext.Session.GetObject("accesstoken");
        ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");
        // A missing token throws a RedirectException wrapping a redirect to sign-in. The callers
        // invoke this inside their try blocks, but they catch only RpcException, so this exception
        // passes through them unhandled.
        if (accessToken == null)
            throw new RedirectException(RedirectToAction(nameof(AuthenticationController.SignIn), "Authentication"));
        else
            return accessToken;
    }

    // GET: ManagementController/Add
    /// <summary>
    /// open a management registration page
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    public async Task<IActionResult> Add(string msg, string Status, Guid mId)
    {
        // Stays empty unless a record is loaded below, so a request without mId renders a blank
        // form for a new entry.
        ManagementVM managementVM = new ManagementVM();
        // Values read by the view to mark the management menu state; the POST Add sets the same
        // pair, while List sets MMenuActiveL instead.
        ViewBag.MTabExpand = "is-expanded";
        ViewBag.MMenuActiveA = "active";
        if (msg != null)
        {
            // Only these four msg values copy Status into TempData under the same key; any other
            // msg is ignored. For example, msg=Update&Status=Saved gives TempData["Update"] =
            // "Saved".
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

        // Guid.Empty (also the bound value when mId is absent) means create mode; any other id
        // loads that record so the form opens prefilled for editing.
        if (mId != Guid.Empty)
        {
            //pass Mangement Id to gRPC Services
            try
            {
                using GrpcChannel channel = httpConnect.Initial();
                var getManagementByIdClient = new RpcManagement.RpcManagementClient(channel);
                ManagementLookupModel input = new ManagementLookupModel()
                {
                    ManagementId = mId.ToString(),
                };
                // GetSessionData runs while this header is built, so a missing token stops the
                // action before any remote call is made.
                Metadata headers = new Metadata
                                {
                                    {"Authorization", $"Bearer {GetSessionData()}" }
                                };
                ManagementRequest management = await getManagementByIdClient.GetManagementByIdAsync(input, headers);
                // The channel is shut down before the reply is examined; the reply is already
                // fully received at this point.
                await channel.ShutdownAsync();
                // A protobuf message field is null when the server leaves it unset, so a null
                // Error is taken as success.
                if (management.Error == null)
                {
                    // Guid.Parse throws FormatException on a non-GUID id, and the RpcException
                    // handler below does not catch it.
                    managementVM.ManagementId = Guid.Parse(management.ManagementId);
                    managementVM.Name = management.Name;
                    managementVM.PhoneNumber = management.PhoneNumber;
                    managementVM.OfficeNumber = management.OfficeNumber;
                    managementVM.EmailAddress = management.EmailAddress;
                    managementVM.Address1 = management.Address1;
                    managementVM.Address2 = management.Address2;
                    managementVM.City = management.City;
                    managementVM.State = management.State;
                    managementVM.ZipCode = management.ZipCode;
                    managementVM.Country = management.Country;
                    managementVM.Description = management.Description;
                    managementVM.Status = management.Status;
                    return View(managementVM);
                }
                else
                {
                    // A service-reported error sends the user to the list with the message shown
                    // under the Invalid key.
                    return RedirectToAction(nameof(ManagementController.List), "Management", new { msg = "Invalid", Status = management.Error.Message });
                }
            }
            catch (RpcException ex)
            {
                // The status code chooses the target Error action; the message is the detail
                // followed by the code name, e.g. "No access (PermissionDenied)".
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction(nameof(ErrorController.PermissionDenied), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction(nameof(ErrorController.Unknown), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction(nameof(ErrorController.Unauthenticated), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    // Any other code returns to the list with a suffix, e.g. Detail "Timeout" and
                    // DeadlineExceeded give "Timeout (DeadlineExceeded) Internal Server Error.".
                    return RedirectToAction(nameof(List), "Management", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }
        // Reached only when mId is empty, returning the blank model.
        return View(managementVM);
    } // Add

    // POST: ManagementController/Add
    [HttpPost]
    public async Task<IActionResult> Add(ManagementVM managementVM)
    {
        ViewBag.MTabExpand = "is-expanded";
        ViewBag.MMenuActiveA = "active";
        // The posted ManagementId decides the operation: empty means insert a new record, anything
        // else means update the record with that id.
        if (managementVM.ManagementId == Guid.Empty)
        {
            // The insert request leaves ManagementId unset; every other form field is copied as
            // is.
            ManagementRequest ManagementRequest = new ManagementRequest()
            {
                Name = managementVM.Name,
                PhoneNumber = managementVM.PhoneNumber,
                OfficeNumber = managementVM.OfficeNumber,
                EmailAddress = managementVM.EmailAddress,
                Address1 = managementVM.Address1,
                Address2 = managementVM.Address2,
                City = managementVM.City,
                State = managementVM.State,
                ZipCode = managementVM.ZipCode,
                Country = managementVM.Country,
                Description = managementVM.Description,
                Status = managementVM.Status,
            };
            // ManagementDocs is null when the form posts no files; in that case the request
            // carries no documents.
            if (managementVM.ManagementDocs != null)
            {
                foreach (var File in managementVM.ManagementDocs)
                {
                    var ManagementDocModel = new ManagementDocModel
                    {
                        FileName = File.FileName,
                        FileType = File.ContentType
                    };
                    // Each upload is buffered whole in memory, and ByteString.CopyFrom copies the
                    // array again, so for a moment a file occupies roughly twice its size.
                    using (var stream = new MemoryStream())
                    {
                        await File.CopyToAsync(stream);
                        ManagementDocModel.File = Google.Protobuf.ByteString.CopyFrom(stream.ToArray());
                    }
                    // Appends to the repeated documents field; files keep their upload order.
                    ManagementRequest.ManagementDocs.Add(ManagementDocModel);
                }
            }

            //insert new Management document
            try
            {
                using GrpcChannel channel = httpConnect.Initial();
                var insertManagementClient = new RpcManagement.RpcManagementClient(channel);
                Metadata headers = new Metadata
                            {
                                {"Authorization", $"Bearer {GetSessionData()}" }
                            };
                // The Bearer header is built just above, so a missing session token stops the
                // action before this insert call.
                ManagementResponse reply = await insertManagementClient.InsertManagementAsync(ManagementRequest, headers);
                await channel.ShutdownAsync();
                if (reply.IsOk)
                {
                    var Status = reply.Response;
                    // A successful insert redirects to GET Add without an mId, so the user gets a
                    // fresh blank form plus the success message.
                    return RedirectToAction(nameof(ManagementController.Add), new { msg = "Success", Status = Status });
                }
                else
                {
                    // Builds the failure text from the service error, e.g. Code 3 and Message
                    // "Name required" give "(Error :3.) Name required".
                    var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                    // A failed insert goes to the list page, not back to the form; the entered
                    // values are not kept.
                    return RedirectToAction(nameof(ManagementController.List), new { msg = "Invalid", Status = Status });
                }
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction(nameof(ErrorController.PermissionDenied), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction(nameof(ErrorController.Unknown), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction(nameof(ErrorController.Unauthenticated), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    // Unmapped status codes on insert return to the Add form with the Invalid
                    // message.
                    return RedirectToAction(nameof(Add), "Management", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }
        else //update Management document
        {
            // The update request matches the insert request, except that it carries the record id
            // as a string.
            ManagementRequest ManagementRequest = new ManagementRequest()
            {
                ManagementId = managementVM.ManagementId.ToString(),
                Name = managementVM.Name,
                PhoneNumber = managementVM.PhoneNumber,
                OfficeNumber = managementVM.OfficeNumber,
                EmailAddress = managementVM.EmailAddress,
                Address1 = managementVM.Address1,
                Address2 = managementVM.Address2,
                City = managementVM.City,
                State = managementVM.State,
                ZipCode = managementVM.ZipCode,
                Country = managementVM.Country,
                Description = managementVM.Description,
                Status = managementVM.Status,
            };
            // Any newly uploaded files are packed the same way as for insert and sent with the
            // update.
            if (managementVM.ManagementDocs != null)
            {
                foreach (var File in managementVM.ManagementDocs)
                {
                    var ManagementDocModel = new ManagementDocModel
                    {
                        FileName = File.FileName,
                        FileType = File.ContentType
                    };
                    using (var stream = new MemoryStream())
                    {
                        await File.CopyToAsync(stream);
                        ManagementDocModel.File = Google.Protobuf.ByteString.CopyFrom(stream.ToArray());
                    }
                    ManagementRequest.ManagementDocs.Add(ManagementDocModel);
                }
            }
            try
            {
                //update Management document
                using GrpcChannel channel = httpConnect.Initial();
                var updateManagementClient = new RpcManagement.RpcManagementClient(channel);
                Metadata headers = new Metadata
                            {
                                {"Authorization", $"Bearer {GetSessionData()}" }
                            };
                // The update goes through the same channel and header pattern as insert.
                ManagementResponse reply = await updateManagementClient.UpdateManagementAsync(ManagementRequest, headers);
                await channel.ShutdownAsync();
                if (reply.IsOk)
                {
                    var Status = reply.Response;
                    // A successful update lands on the list with the Update message, unlike
                    // insert, which returns to the form.
                    return RedirectToAction(nameof(ManagementController.List), new { msg = "Update", Status = Status });
                }
                else
                {
                    var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                    // No mId is passed, so the form the user returns to after a failed update is
                    // blank, not the record being edited.
                    return RedirectToAction(nameof(ManagementController.Add), new { msg = "Invalid", Status = Status });
                }
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction(nameof(ErrorController.PermissionDenied), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction(nameof(ErrorController.Unknown), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction(nameof(ErrorController.Unauthenticated), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    // Unmapped codes also return to an empty Add form, because no mId is passed.
                    return RedirectToAction(nameof(Add), "Management", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }
    } // Add

    // GET: ManagementController/list
    /// <summary>
    /// open management list and return all management
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    public async Task<IActionResult> List(string msg, string Status)
    {
        // MMenuActiveL marks the list entry, where the Add actions set MMenuActiveA.
        ViewBag.MTabExpand = "is-expanded";
        ViewBag.MMenuActiveL = "active";
        // The same four-way msg to TempData copy as in GET Add; it lets redirects from the other
        // actions show their result here.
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
        try
        {
            using GrpcChannel channel = httpConnect.Initial();
            var allManagementClient = new RpcManagement.RpcManagementClient(channel);
            Metadata headers = new Metadata
                            {
                                {"Authorization", $"Bearer {GetSessionData()}" }
                            };
            // GetAllManagementsAsync takes no filter, so it is sent an empty request message.
            Empty empty = new Empty { };
            ManagementsList ManagementList = await allManagementClient.GetAllManagementsAsync(empty, headers);
            await channel.ShutdownAsync();
            // The whole list goes to the view through ViewBag; the view is returned without a
            // model.
            ViewBag.ManagementLists = ManagementList;
            return View();
        }
        catch (RpcException ex)
        {
            if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
            {
                return RedirectToAction(nameof(ErrorController.PermissionDenied), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
            {
                return RedirectToAction(nameof(ErrorController.Unknown), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
            {
                return RedirectToAction(nameof(ErrorController.Unauthenticated), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            }
            else
            {
                // Unmapped codes go to Error/Unknown, not List. Redirecting to List here would run
                // this same failing action again.
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }
        }
    } // List

    /// <summary>
    /// download the management document
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [HttpGet]
    public async Task<IActionResult> GetDocumentById(Guid id)
    {
        // No ViewBag or TempData is set here, because a successful call returns a file rather than
        // a view.
        try
        {
            using GrpcChannel channel = httpConnect.Initial();
            var findManagementDocById = new RpcManagement.RpcManagementClient(channel);
            ManagementDocLookUpModel input = new ManagementDocLookUpModel()
            {
                ManagementDocId = id.ToString()
            };
            Metadata headers = new Metadata
                        {
                            {"Authorization", $"Bearer {GetSessionData()}" }
                        };
            // The returned document message carries either the file content or an Error.
            ManagementDocModel ManagementDoc = await findManagementDocById.GetManagementDocByIdAsync(input, headers);
            await channel.ShutdownAsync();
            if (ManagementDoc.Error == null)
            {
                // Sends the stored bytes with the content type and file name held by the service,
                // so the browser treats the response as a download named after the original
                // upload.
                return File(ManagementDoc.File.ToByteArray(), ManagementDoc.FileType, ManagementDoc.FileName);
            }
            else
            {
                // A service error returns the user to the list with the error message under the
                // Invalid key.
                return RedirectToAction(nameof(ManagementController.List), "Management", new { msg = "Invalid", Status = ManagementDoc?.Error?.Message });
            }
        }
        catch (RpcException ex)
        {
            if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
            {
                return RedirectToAction(nameof(ErrorController.PermissionDenied), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
            {
                return RedirectToAction(nameof(ErrorController.Unknown), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
            {
                return RedirectToAction(nameof(ErrorController.Unauthenticated), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            }
            else
            {
                // Other codes return to the list with the Internal Server Error suffix.
                return RedirectToAction(nameof(ManagementController.List), "Management", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }
        }
    } // GetDocumentById

    /// <summary>
    /// delete management
    /// </summary>
    /// <param name="mId"></param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteManagement(Guid mId)
    {
        // The ValidateAntiForgeryToken attribute means this action runs only for a POST that
        // carries a valid antiforgery token; a plain link or GET cannot trigger it.
        try
        {
            using GrpcChannel channel = httpConnect.Initial();
            var DeleteById = new RpcManagement.RpcManagementClient(channel);
            // The delete request carries only the record id as a string; an empty Guid is still
            // sent as all zeros.
            ManagementLookupModel input = new ManagementLookupModel()
            {
                ManagementId = mId.ToString()
            };
            Metadata headers = new Metadata
                        {
                            { "Authorization", $"Bearer {GetSessionData()}" }
                        };
            // Deletion is carried out by the service; this controller only passes the id and reads
            // IsOk.
            ManagementResponse reply = await DeleteById.DeleteManagementAsync(input, headers);
            await channel.ShutdownAsync();
            if (reply.IsOk)
            {
                var Status = reply.Response;
                // Success and failure both return to the list, under the Delete and Invalid keys
                // respectively.
                return RedirectToAction(nameof(ManagementController.List), new { msg = "Delete", Status = Status });
            }
            else
            {
                // The same "(Error :code.) message" format as the insert and update failures.
                var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                return RedirectToAction(nameof(ManagementController.List), new { msg = "Invalid", Status = Status });
            }
        }
        catch (RpcException ex)
        {
            if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
            {
                return RedirectToAction(nameof(ErrorController.PermissionDenied), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
            {
                return RedirectToAction(nameof(ErrorController.Unknown), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
            {
                return RedirectToAction(nameof(ErrorController.Unauthenticated), "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
            }
            else
            {
                // Unmapped codes on delete also land on the list with the Internal Server Error
                // suffix.
                return RedirectToAction(nameof(ManagementController.List), "Management", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }
        }
    }
}
