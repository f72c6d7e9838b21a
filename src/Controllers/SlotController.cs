/*
 * Serves the residence admin pages for slots, turning each form post or page load into one gRPC
 * call and turning the reply into a view or a redirect. Every action reads the residence id and
 * access token from session, opens a channel from HttpConnect, sends the token as a Bearer header
 * and shuts the channel down once the reply arrives. Results are passed between requests through a
 * redirect with msg and Status query values. The GET actions then copy that Status into TempData
 * under the msg key. RpcException status codes are sent to matching Error actions, and everything
 * else falls back to a slot page with an Invalid alert.
 */
using SOLRITRA.Utility.Models;
using SOLRITRA.Web.Utility;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Mvc;

namespace SOLRITRA.Web.Controllers
{
    /// <summary>
    /// Each action builds its own channel and client, so no gRPC state outlives a single action
    /// call.
    /// </summary>
    public class SlotController : Controller
    {
        /// <summary>
        /// Controllers are created per request by default in ASP.NET Core, so this helper is a
        /// fresh instance for each request and holds no shared connection.
        /// </summary>
        private HttpConnect httpConnect = new();

        /// <summary>
        /// Returns the session access token for the Bearer header, or throws when there is none.
        /// Every gRPC call in this controller calls it while building headers, inside a try block.
        /// </summary>
        private object? GetSessionData()
        {
            //Get Session for login user Access Token in Token Session
            object? access_token = HttpContext.Session.GetObject("accesstoken");
            // The refresh token is copied to ViewBag on every call, so a view rendered after any
            // gRPC call can read it.
            ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");
            if (access_token is not null)
            {
                return access_token;
            }
            // The redirect travels inside a RedirectException rather than as a return value. It is
            // not an RpcException, so none of the catch blocks in this controller handle it, and
            // it leaves the action.
            throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
        }

        /// <summary>
        /// Shows the slot form. With an empty sId it shows a blank form for insert; with a
        /// non-empty sId it loads that slot for editing. msg and Status arrive from the redirects
        /// issued by the POST actions.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid sId)
        {
            Slot SlotDt = new();

            // These ViewBag flags mark the Slot menu group as expanded and the Add entry as
            // active. List sets SlMenuActiveL instead.
            ViewBag.SlTabExpand = "is-expanded";
            ViewBag.SlMenuActiveA = "active";


            // Copies Status into the TempData slot named by msg so the view can show one alert.
            // Any msg other than the four listed, or a null msg, sets no alert.
            if (msg != null)
            {
                switch (msg)
                {
                    // Alert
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

            object? residenceId = HttpContext.Session.GetObject("residenceId");

            #region Load All Facilities

            // The facility list for the form's picker is loaded first, and a failure here does not
            // stop the page from rendering.
            try
            {
                using var channel = httpConnect.Initial();
                // grpc get All Facilities
                var allFacilities = new RpcFacility.RpcFacilityClient(channel);
                var headers = new Metadata();
                // Metadata is sent as gRPC request headers, so the service receives the token as a
                // standard Authorization: Bearer value.
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var ResidenceIdInput = new ResidenceFacilityLookupModel
                {
                    ResidenceId = residenceId.ToString()
                };
                var facilityLists = await allFacilities.GetAllFacilitiesByResidenceByIdAsync(ResidenceIdInput, headers);
                // ShutdownAsync runs only when the call succeeds; if the call throws, the using
                // declaration still disposes the channel as it leaves scope.
                await channel.ShutdownAsync();

                ViewBag.facilityLists = facilityLists;

            }
            catch (RpcException e)
            {
                // On failure ViewBag.facilityLists holds a StatusCode instead of the reply, so the
                // view gets one of two different types under this key.
                ViewBag.facilityLists = e.Status.StatusCode;

            }
            #endregion

            // Guid.Empty means no slot was requested. The model binder also yields Guid.Empty when
            // sId is missing from the query.
            if (sId != Guid.Empty)
            {
                try
                {
                    using var channel = httpConnect.Initial();
                    // grpc provider slot by Id
                    var SlotById = new RpcSlot.RpcSlotClient(channel);
                    SlotLookupModel input = new SlotLookupModel
                    {
                        SlotId = sId.ToString()
                    };
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    // The service can report an error either inside the reply through its Error
                    // field or by throwing an RpcException. The code below handles both.
                    var reply = await SlotById.GetSlotByIdAsync(input, headers);
                    await channel.ShutdownAsync();

                    // save input to variable
                    if (reply.Error is null)
                    {
                        SlotDt.SlotId = Guid.Parse(reply.SlotId);
                        SlotDt.SlotName = reply.SlotName;
                        SlotDt.From = reply.From;
                        SlotDt.To = reply.To;
                        SlotDt.People = reply.People;
                        SlotDt.Status = reply.Status;

                        // add residence to slot
                        if (SlotDt.Residence is not null)
                            SlotDt.Residence = new Residence
                            {
                                ResidenceId = SlotDt.Residence.ResidenceId,
                                ResidenceName = SlotDt.Residence.ResidenceName
                            };
                    }
                    else
                    {
                        // An application-level error sends the user to the list with an Invalid
                        // alert carrying the service's message, instead of showing a half-filled
                        // form.
                        return RedirectToAction("List", "Slot", new { msg = "Invalid", Status = reply.Error.Message });
                    }
                }
                catch (RpcException e)
                {
                    #region catch reply status

                    // Maps the gRPC status to an Error action and passes the detail with the code
                    // name, for example detail "denied" with PermissionDenied becomes "denied
                    // (PermissionDenied)". Codes other than the three listed go to the list with
                    // an Invalid alert.
                    if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    else
                        return RedirectToAction("List", "Slot", new { msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                    #endregion
                }
            }

            // For insert, SlotDt is still the blank Slot created at the top of the action.
            return View(SlotDt);
        }

        /// <summary>
        /// Handles both insert and update from the same form. The posted SlotId picks the branch:
        /// empty inserts a new slot, anything else updates it.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Add(SlotVM Slot)
        {
            ViewBag.SlTabExpand = "is-expanded";
            ViewBag.SlMenuActiveA = "active";

            object? residenceId = HttpContext.Session.GetObject("residenceId");

            // The form posts Guid.Empty for a new slot, so this check is the only thing separating
            // insert from update.
            if (Slot.SlotId == Guid.Empty)
            {
                #region Insert Slot

                // The residence comes from session, not from the form, and falls back to an empty
                // string when session has none. FacilityId is the posted Facility converted to
                // text.
                var insertSlot = new SlotRequest
                {
                    SlotName = Slot.SlotName,
                    From = Slot.From,
                    To = Slot.To,
                    People = Slot.People,
                    Status = Slot.Status,
                    ResidenceId = residenceId?.ToString() ?? "",
                    FacilityId = Slot.Facility.ToString()
                };

                try
                {
                    using var channel = httpConnect.Initial();
                    // grpc Insert Slot
                    var InsertSlot = new RpcSlot.RpcSlotClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await InsertSlot.InsertSlotAsync(insertSlot, headers);
                    await channel.ShutdownAsync();

                    string Status;
                    // Only an explicit true counts as success; any other value takes the error
                    // branch and reads reply.Error.
                    if (reply.IsOk is true)
                    {
                        Status = reply.Response;
                        // After a successful insert the user is sent back to a blank Add form with
                        // a Success alert, ready for the next slot.
                        return RedirectToAction("Add", new { msg = "Success", Status = Status });
                    }
                    else
                    {
                        // Builds the alert text from the error code and message; code 5 with
                        // message "Not found" gives "(Error :5.) Not found".
                        Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                        return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                    }
                }
                catch (RpcException e)
                {
                    #region catch reply status

                    // Same status mapping as the GET form load, except that unlisted codes return
                    // to the Add form rather than the list.
                    if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    else
                        return RedirectToAction("Add", "Slot", new { msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                    #endregion
                }
                #endregion
            }
            else
            {
                #region Update Slot
                // The update request carries SlotId and the editable fields only; ResidenceId and
                // FacilityId are left unset here.
                var updateSlot = new SlotRequest
                {
                    SlotId = Slot.SlotId.ToString(),
                    SlotName = Slot.SlotName,
                    From = Slot.From,
                    To = Slot.To,
                    People = Slot.People,
                    Status = Slot.Status,
                };

                try
                {
                    using var channel = httpConnect.Initial();
                    // grpc provider update Slot
                    var UpdateSlot = new RpcSlot.RpcSlotClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await UpdateSlot.UpdateSlotAsync(updateSlot, headers);
                    await channel.ShutdownAsync();

                    string Status;
                    if (reply.IsOk is true)
                    {
                        Status = reply.Response;
                        // A successful update goes to the list with an Update alert, where the
                        // changed slot can be seen.
                        return RedirectToAction("List", new { msg = "Update", Status = Status });
                    }
                    else
                    {
                        Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                        // This redirect passes no sId, so a failed update reopens the form blank
                        // with the error shown as an Invalid alert.
                        return RedirectToAction("Add", new { msg = "Invalid", Status = Status });
                    }
                }
                catch (RpcException e)
                {
                    #region catch reply status

                    // Same mapping as the insert branch; unlisted codes also return to a blank Add
                    // form.
                    if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    else
                        return RedirectToAction("Add", "Slot", new { msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                    #endregion
                }
                #endregion
            }
        }

        /// <summary>
        /// Lists all slots of the session residence. It is also the landing page for most redirects
        /// in this controller, which is why it reads msg and Status.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status)
        {

            ViewBag.SlTabExpand = "is-expanded";
            ViewBag.SlMenuActiveL = "active";

            if (msg != null)
            {
                switch (msg)
                {
                    // Alert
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

            object? residenceId = HttpContext.Session.GetObject("residenceId");

            try
            {
                using var channel = httpConnect.Initial();
                // grpc get All Slots
                var allSlots = new RpcSlot.RpcSlotClient(channel);
                // With no residence in session, an empty residence id is sent; what the service
                // returns for it is decided by the service.
                var ResidenceIdInput = new ResSlotLookupModel
                {
                    ResidenceId = residenceId?.ToString() ?? ""
                };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var SlotList = await allSlots.GetAllSlotsAsync(ResidenceIdInput, headers);
                await channel.ShutdownAsync();

                // The list is passed through ViewBag rather than as the view model, so View() is
                // called with no model.
                ViewBag.SlotLists = SlotList;

                return View();
            }
            catch (RpcException e)
            {
                #region catch reply status

                // Unlike the other actions, unlisted codes go to Error/Unknown instead of back to
                // List. A failing listing therefore does not redirect to itself.
                if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                else
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                #endregion
            }

        }

        /// <summary>
        /// Deletion happens only by POST and requires a valid antiforgery token, so a plain link or
        /// cross-site GET cannot remove a slot.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteSlot(Guid sId)
        {
            try
            {
                using var channel = httpConnect.Initial();
                // grpc provider Delete Slot
                var DeleteById = new RpcSlot.RpcSlotClient(channel);
                var input = new SlotLookupModel
                {
                    SlotId = sId.ToString()
                };
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await DeleteById.DeleteSlotAsync(input, headers);
                await channel.ShutdownAsync();

                string Status;
                // Either outcome lands on the list: Delete alert with the service response on
                // success, or Invalid alert with the formatted error code and message otherwise.
                if (reply.IsOk is true)
                {
                    Status = reply.Response;
                    return RedirectToAction("List", new { msg = "Delete", Status = Status });
                }
                else
                {
                    Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                    return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                }
            }
            catch (RpcException e)
            {
                #region catch reply status

                // Same status mapping as above; unlisted codes return to the list with an Invalid
                // alert.
                if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                else
                    return RedirectToAction("List", "Slot", new { msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                #endregion
            }
        }
    }
}
