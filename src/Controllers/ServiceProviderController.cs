/*
 * Lets signed-in users view, create, edit, list and delete service-provider records by calling a
 * gRPC service instead of a local database. Each action opens a channel from the shared
 * HttpConnect, builds an RpcSerProvider client, attaches the session access token as a Bearer
 * Authorization header, makes one call and shuts the channel down. Results reach the user through
 * redirects that carry a msg/Status pair; the target action copies Status into TempData under the
 * key named by msg. Any RpcException is mapped by status code to an Error action, or else back to
 * the Add or List page.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SOLRITRA.Web.Utility;

namespace SOLRITRA.Web.Controllers
{
    using global::SOLRITRA.Utility.Models;
    using Microsoft.AspNetCore.Authorization;

    /// <summary>
    /// Holds no state between calls beyond the HttpConnect field. The access token and residence id
    /// live in the HTTP session, so every action relies on a prior sign-in having stored them
    /// there.
    /// </summary>
    public class ServiceProviderController : Controller
    {
        /// <summary>
        /// httpConnect object will be used while using gRPC channels.
        /// </summary>
        HttpConnect httpConnect = new HttpConnect();

        /// <summary>
        /// Returns the stored access token used in every Bearer header. It also copies the refresh
        /// token into ViewBag as a side effect. Each action calls it while building the Metadata,
        /// so a missing token throws before any RPC is sent.
        /// </summary>
        private object GetSessionData()
        {
            var accesstoken = this.HttpContext.Session.GetObject<object>("accesstoken");
            ViewBag.Refreshtoken= this.HttpContext.Session.GetObject<object>("refreshtoken");
            // A null token throws a RedirectException that wraps a redirect to
            // Authentication/SignIn. Every catch block below catches only RpcException, so this
            // exception always passes out of the action uncaught.
            if (accesstoken != null)
                return accesstoken;
            else
                throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
        }
        /// <summary>
        /// Serves both an empty form and a filled one. A missing sId binds to Guid.Empty and
        /// returns a blank SerProviderVM for a new record. A real sId loads that record so the POST
        /// Add can send it as an update.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid sId)
        {
            ViewBag.STabExpand = "is-expanded";
            ViewBag.SMenuActiveA = "active";

            // Feeds the notification mechanism that the redirects in this controller rely on. For
            // example, the POST Add redirects here with msg="Success" and Status set to the
            // server's response, so that text lands in TempData["Success"]. An unrecognised msg is
            // ignored and nothing is stored.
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
           
           

            SerProviderVM serProviderVM = new SerProviderVM();
            if (sId != Guid.Empty)
            {
                try
                {
                    // The using block disposes the channel even when the call throws and the
                    // ShutdownAsync line is skipped.
                    using (var channel = httpConnect.Initial())
                    {
                        var GetSerProviderById = new RpcSerProvider.RpcSerProviderClient(channel);
                        var LookupById = new SerProviderLookupModel() { SerProviderId = sId.ToString() };
                        var headers = new Metadata
                        {
                              { "Authorization", $"Bearer {GetSessionData().ToString()}" }
                            
                        };
                        var reply = await GetSerProviderById.GetSerProviderByIdAsync(LookupById, headers);
                        await channel.ShutdownAsync();
                        // The reply carries its own Error field, so a failure can come back
                        // without an RpcException. That case goes to List with msg="Invalid" and
                        // the server's error message.
                        if (reply.Error == null)
                        {

                            // Guid.Parse throws FormatException if the service returns an id that
                            // is not a valid GUID, and that exception is not caught here.
                            serProviderVM.SerProviderId = Guid.Parse(reply.SerProviderId);
                            serProviderVM.CompanyName = reply.CompanyName;
                            serProviderVM.Description = reply.Description;
                            serProviderVM.PhoneNumber = reply.PhoneNumber;
                            serProviderVM.Link = reply.Link;
                            serProviderVM.Natureofbusiness = reply.Natureofbusiness;
                            serProviderVM.Price = reply.Price;
                            serProviderVM.Status = reply.Status;
                            if (serProviderVM.Residence != null)
                            {
                                serProviderVM.Residence = new global::SOLRITRA.Utility.Models.Residence()
                                {
                                    ResidenceId = serProviderVM.Residence.ResidenceId,
                                    ResidenceName = serProviderVM.Residence.ResidenceName
                                };
                            }
                        }
                        else
                        {
                            return RedirectToAction("List", "ServiceProvider", new { msg = "Invalid", Status = reply.Error.Message });
                        }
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
                        return RedirectToAction("List", "ServiceProvider", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                    }
                }
            }
            return View(serProviderVM);
        }

        /// <summary>
        /// Chooses the operation from the id posted with the form. Guid.Empty means a new record
        /// and calls InsertSerProvider; any other id calls UpdateSerProvider for that record.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Add(SerProviderVM serProviderVM)
        {
            ViewBag.STabExpand = "is-expanded";
            ViewBag.SMenuActiveA = "active";
            // A record is tied to the residence stored in the session. When no residenceId is
            // stored, ResidenceId is sent as an empty string.
            var residenceId = this.HttpContext.Session.GetObject<object>("residenceId");
            if (serProviderVM.SerProviderId == Guid.Empty)
            {
                try
                {
                    SerProviderRequest request = new SerProviderRequest()
                    {
                      
                        CompanyName = serProviderVM.CompanyName,
                        Description = serProviderVM.Description,
                        PhoneNumber = serProviderVM.PhoneNumber,
                        Link = serProviderVM.Link,
                        Price = serProviderVM.Price,
                        Natureofbusiness = serProviderVM.Natureofbusiness,
                        Status = serProviderVM.Status,
                        ResidenceId = residenceId?.ToString() ?? "",
                    };

                    // The logo is optional. When present, the whole upload is buffered in memory
                    // and copied into a protobuf ByteString, so the file's full size is held in
                    // the request.
                    if (serProviderVM.Logo != null)
                    {
                        using (var ms = new MemoryStream())
                        {
                            await serProviderVM.Logo.CopyToAsync(ms);
                            request.Logo = Google.Protobuf.ByteString.CopyFrom(ms.ToArray());
                        }
                    }

                    using (var channel = httpConnect.Initial())
                    {
                        var InsertSerProviders = new RpcSerProvider.RpcSerProviderClient(channel);
                        var headers = new Metadata
                        {
                              { "Authorization", $"Bearer {GetSessionData().ToString()}" }
                            
                        };
                        var reply = await InsertSerProviders.InsertSerProviderAsync(request, headers);
                        await channel.ShutdownAsync();
                        // A successful insert returns to a blank Add form with the success text. A
                        // failed insert goes to List, with a Status such as "(Error :3.) Bad
                        // phone" built from the reply's error code and message.
                        if (reply.IsOk)
                        {
                            var msg = reply.Response;
                            return RedirectToAction("Add", new { msg = "Success", Status = msg });
                        }
                        else
                        {
                            var Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;
                            return RedirectToAction("List", new { msg = "Invalid", Status });
                        }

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
                        // Other RPC codes return to the Add form as an Invalid message, unlike the
                        // GET Add, which sends them to List.
                        return RedirectToAction("Add", "ServiceProvider", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                    }
                }
            }
            else
            {
                // The update request does not set ResidenceId; only the record's own fields and
                // the optional logo are sent.
                SerProviderRequest request = new SerProviderRequest()
                {
                    SerProviderId = serProviderVM.SerProviderId.ToString(),
                    CompanyName = serProviderVM.CompanyName,
                    Description = serProviderVM.Description,
                    PhoneNumber = serProviderVM.PhoneNumber,
                    Link = serProviderVM.Link,
                    Price = serProviderVM.Price,
                    Natureofbusiness = serProviderVM.Natureofbusiness,
                    Status = serProviderVM.Status
                    

                };
                // This read of the upload happens before the try block, so an exception while
                // copying the logo is not turned into a redirect.
                if (serProviderVM.Logo != null)
                {
                    using (var ms = new MemoryStream())
                    {
                        await serProviderVM.Logo.CopyToAsync(ms);
                        request.Logo = Google.Protobuf.ByteString.CopyFrom(ms.ToArray());
                    }
                }

                try
                {
                    using (var channel = httpConnect.Initial())
                    {
                        var UpdateSerProvider = new RpcSerProvider.RpcSerProviderClient(channel);
                        var headers = new Metadata
                        {
                              { "Authorization", $"Bearer {GetSessionData().ToString()}" }
                            
                        };
                        var reply = await UpdateSerProvider.UpdateSerProviderAsync(request, headers);
                        await channel.ShutdownAsync();
                        // A successful update goes to List. A failure goes to Add without an sId,
                        // so the user lands on an empty form rather than the record being edited.
                        if (reply.IsOk)
                        {
                            var msg = reply.Response;
                            return RedirectToAction("List", new { msg = "Update", Status = msg });
                        }
                        else
                        {
                            var Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;
                            return RedirectToAction("Add", new { msg = "Invalid", Status });
                        }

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
                        return RedirectToAction("Add", "ServiceProvider", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                    }
                }
            }
        }
        /// <summary>
        /// Fetches every service provider for the session's residence, or sends an empty residence
        /// id when none is stored. It hands the whole reply to the view through
        /// ViewBag.SerProviderLists instead of a model. It also shows any msg/Status passed by a
        /// redirect.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status)
        {
            ViewBag.STabExpand = "is-expanded";
            ViewBag.SMenuActiveL = "active";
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

            var residenceId = this.HttpContext.Session.GetObject<object>("residenceId");
            try
            {
                using (var channel = httpConnect.Initial())
                {
                    var GetAllSerProvider = new RpcSerProvider.RpcSerProviderClient(channel);
                    var ResSerProviderLookupModel = new ResSerProviderLookupModel() { ResidenceId = residenceId?.ToString() ?? "" };
                    var headers = new Metadata
                    {
                          { "Authorization", $"Bearer {GetSessionData().ToString()}" }
                            
                    };
                    // The reply object is stored as returned, so the view depends on the shape of
                    // the GetAllSerProviders response message.
                    var serProviderList = await GetAllSerProvider.GetAllSerProvidersAsync(ResSerProviderLookupModel, headers);
                    await channel.ShutdownAsync();

                    ViewBag.SerProviderLists = serProviderList;
                    return View();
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
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }
        /// <summary>
        /// Deletes by id and always finishes with a redirect. Because of the anti-forgery check,
        /// the request must come from a form that includes the anti-forgery token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteServiceProvider(Guid sId)
        {

            try
            {
                using (var channel = httpConnect.Initial())
                {
                    var DeleteById = new RpcSerProvider.RpcSerProviderClient(channel);
                    // The id is sent as a string without any check here, so an unbound or
                    // Guid.Empty sId is still passed to the service, which decides the outcome
                    // through IsOk or an RpcException.
                    var LookupById = new SerProviderLookupModel() { SerProviderId = sId.ToString() };
                    var headers = new Metadata
                    {
                          { "Authorization", $"Bearer {GetSessionData().ToString()}" }
                            
                    };
                    var reply = await DeleteById.DeleteSerProviderAsync(LookupById, headers);
                    await channel.ShutdownAsync();

                    // Both outcomes return to List. Success shows the server's response under the
                    // "Delete" key, and failure shows the built "(Error :code.) message" text
                    // under "Invalid".
                    if (reply.IsOk)
                    {
                        var Status = reply.Response;
                        return RedirectToAction("List", new { msg = "Delete", Status = Status });
                    }
                    else
                    {
                        var Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;
                        return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                    }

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
                    // Codes other than the three handled above also land on List as an Invalid
                    // message, with " Internal Server Error." appended after the status code.
                    return RedirectToAction("List", "ServiceProvider", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }
    }
}
