/*
 * An MVC controller that manages facility records by forwarding each action to the RpcFacility
 * gRPC service, sending the session access token as a bearer header. GET Add either shows an empty
 * form or loads one record for editing. POST Add inserts or updates depending on whether the form
 * carries a FacilityId. List fetches every facility, and DeleteFacility removes one. Outcomes
 * travel between actions as msg and Status route values, which the GET actions copy into TempData
 * for the views. Every action opens its own channel and shuts it down after one call, and
 * RpcException status codes are mapped to Error controller actions.
 */
using Microsoft.AspNetCore.Mvc;
using SOLRITRA.Web.Utility;
using Grpc.Core;
using Grpc.Net.Client;
using SOLRITRA.Utility.Models;

namespace SOLRITRA.Web.Controllers
{
    public class FacilityController : Controller
    {
        /// <summary>
        /// Shared by all actions of this controller instance; each call to Initial() yields a fresh
        /// channel that the action disposes itself.
        /// </summary>
        HttpConnect httpConnect = new HttpConnect();
        /// <summary>
        /// Every gRPC call builds its Authorization header through this method, so a missing token
        /// stops the action before any request is sent. It also copies the refresh token into
        /// ViewBag as a side effect.
        /// </summary>
        private object GetSessionData()
        {
            object accesstoken = this.HttpContext.Session.GetObject<dynamic>("accesstoken");
            ViewBag.Refreshtoken = this.HttpContext.Session.GetObject<dynamic>("refreshtoken");
            if (accesstoken == null)
            {
                // The catch blocks in this controller only handle RpcException, so this exception
                // propagates out of the calling action.
                throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
            }
            return accesstoken;
        }

        //FacilityGetAdd
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid fId)
        {
            FacilityVM facilityVM = new FacilityVM();
            // These ViewBag flags drive the expanded tab and active menu entry for the add page;
            // List sets FMenuActiveL instead.
            try { ViewBag.FTabExpand = "is-expanded"; ViewBag.FMenuActiveA = "active";
                // A null msg means no banner. A msg outside the four listed values is ignored by
                // the switch, so nothing reaches TempData.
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
                // A missing or unbound fId arrives as Guid.Empty, which shows a blank form for a
                // new facility; any other value loads that record for editing.
                if (fId != Guid.Empty)
                {
                    using (GrpcChannel channel = httpConnect.Initial())
                    {
                        var findById = new RpcFacility.RpcFacilityClient(channel);
                        FacilityLookupModel facilityLookup = new()
                        {
                            FacilityId = fId.ToString(),
                        };
                        var headers = new Metadata();
                        // If the session has no token, GetSessionData throws here, and the using
                        // block still disposes the channel.
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");
                        FacilityRequest reply = await findById.GetFacilityByIdAsync(facilityLookup, headers);
                        // The reply is already in hand, so the channel can be shut down before the
                        // reply is inspected.
                        await channel.ShutdownAsync();
                        // A null Error marks success. The reply's string id is parsed back to a
                        // Guid, and that parse is outside the RpcException handler.
                        if (reply.Error == null)
                        {
                            facilityVM.FacilityId = Guid.Parse(reply.FacilityId);
                            facilityVM.Name = reply.Name;
                            facilityVM.Description = reply.Description;
                            facilityVM.Status = reply.Status;
                        }
                        else
                        {
                            // A lookup error sends the user to the list with the service's message
                            // shown as an Invalid banner.
                            return RedirectToAction("List", "Facility", new
                            {
                                msg = "Invalid", Status = reply.Error.Message
                            });
                        }
                    }
                }
                return View(facilityVM);
            }
            catch (Grpc.Core.RpcException ex)
            {
                // PermissionDenied, Unknown and Unauthenticated each go to their own Error action.
                // Any other code falls through to the list, e.g. Detail "x" with NotFound gives
                // Status "x (NotFound) Internal Server Error.".
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                return RedirectToAction("List", "Facility", new
                {
                    msg = "Invalid", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode}) Internal Server Error."
                });
            }           
        }

        //FacilityPostAdd
        [HttpPost]
        public async Task<IActionResult> Add(FacilityVM facilityVM)
        {
            try
            {
                ViewBag.FTabExpand = "is-expanded"; ViewBag.FMenuActiveA = "active";
                // The hidden FacilityId decides the operation: Guid.Empty means insert, and any
                // other id means update of that record.
                if (facilityVM.FacilityId == Guid.Empty)
                {
                    FacilityRequest Post = new()
                    {
                        Name = facilityVM.Name,
                        Description = facilityVM.Description,
                        Status = facilityVM.Status,
                    };
                    using (GrpcChannel channel = httpConnect.Initial())
                    {
                        var Add = new RpcFacility.RpcFacilityClient(channel);
                        var headers = new Metadata();
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");
                        FacilityResponse reply = await Add.InsertFacilityAsync(Post, headers);
                        await channel.ShutdownAsync();
                        // After a successful insert the user returns to a blank Add form with a
                        // Success banner, ready for the next entry.
                        if (reply.IsOk == true)
                        {
                            string Status = reply.Response;
                            return RedirectToAction("Add", new
                            {
                                msg = "Success", Status
                            });
                        }
                        // On failure the list is shown with a message built from the reply's
                        // error, e.g. code 3 with message "m" gives "(Error :3.) m".
                        return RedirectToAction("List", new
                        {
                            msg = "Invalid", Status = $"(Error :{reply.Error.Code}.) {reply.Error.Message}"
                        });
                    }
                   
                }
                else
                {
                    // Unlike the insert request, the update request carries the id as a string so
                    // the service knows which record to change.
                    FacilityRequest Put = new()
                    {
                        FacilityId=facilityVM.FacilityId.ToString(),
                        Name = facilityVM.Name,
                        Description = facilityVM.Description,
                        Status = facilityVM.Status,
                    };
                    using (GrpcChannel channel = httpConnect.Initial())
                    {
                        var Update = new RpcFacility.RpcFacilityClient(channel);
                        var headers = new Metadata();
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");
                        FacilityResponse reply = await Update.UpdateFacilityAsync(Put, headers);
                        await channel.ShutdownAsync();
                        // A successful update goes to the list with an Update banner.
                        if (reply.IsOk == true)
                        {
                            string Status = reply.Response;
                            return RedirectToAction("List", new
                            {
                                msg = "Update", Status
                            });
                        }
                        // This redirect carries no fId, so a failed update reopens Add as a blank
                        // form with the error banner, not the record being edited.
                        return RedirectToAction("Add", new
                        {
                            msg = "Invalid", Status = $"(Error :{reply.Error.Code}.) {reply.Error.Message}"
                        });
                    }
                }
            }
            catch (Grpc.Core.RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                // For POST Add, unmapped codes return to the Add form, while the lookup path in
                // GET Add falls back to the list.
                return RedirectToAction("Add", "Facility", new
                {
                    msg = "Invalid", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode}) Internal Server Error."
                });
            }
        }

        //FacilityList
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status)
        {
            try
            {
                // FMenuActiveL marks the list entry active, in contrast to the FMenuActiveA flag
                // set by Add.
                ViewBag.FTabExpand = "is-expanded"; ViewBag.FMenuActiveL = "active";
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
                // The list is not passed as the view model. It is stored in ViewBag.facilityLists,
                // and View() is returned with no model.
                using (GrpcChannel channel = httpConnect.Initial())
                {
                    var allFacility = new RpcFacility.RpcFacilityClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    // GetAllFacilities takes no filter, so an empty message is sent and every
                    // facility is requested.
                    Empty empty = new();
                    FacilitiesList facilityList = await allFacility.GetAllFacilitiesAsync(empty, headers);
                    await channel.ShutdownAsync();
                    ViewBag.facilityLists = facilityList;
                    // Returning inside the using still disposes the channel after the earlier
                    // ShutdownAsync.
                    return View();
                }
            }
            catch (Grpc.Core.RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                // Unmapped codes go to Error/Unknown here, because falling back to List from List
                // could redirect to itself again.
                return RedirectToAction("Unknown", "Error", new
                {
                    msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode}) Internal Server Error."
                });
            }
        }

        //FacilityDelete
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteFacility(Guid fId)
        {
            try
            {
                using (GrpcChannel channel = httpConnect.Initial())
                {
                    var DeleteById = new RpcFacility.RpcFacilityClient(channel);
                    // The Guid is sent in its string form, the same way as in the GET Add lookup.
                    FacilityLookupModel input = new()
                    {
                        FacilityId = fId.ToString(),
                    };
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    FacilityResponse reply = await DeleteById.DeleteFacilityAsync(input, headers);
                    await channel.ShutdownAsync();
                    // Both outcomes return to the list, with Delete on success and Invalid with
                    // the formatted error code and message on failure.
                    if (reply.IsOk == true)
                    {
                        string Status = reply.Response;
                        return RedirectToAction("List", new
                        {
                            msg = "Delete", Status
                        });
                    }
                    return RedirectToAction("List", new
                    {
                        msg = "Invalid", Status = $"(Error :{reply.Error.Code}.) {reply.Error.Message}"
                    });
                }
            }
            catch (Grpc.Core.RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode})" });
                }
                // As in List, unmapped codes go to Error/Unknown instead of back to the facility
                // pages.
                return RedirectToAction("Unknown", "Error", new
                {
                    msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode}) Internal Server Error."
                });
            }
        }

    }
}
