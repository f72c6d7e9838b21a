/*
 * Lists, re-statuses and deletes facility bookings through gRPC services, each call opening its
 * own channel, sending the session access token as a bearer header and shutting the channel down
 * once the reply arrives. List fills ViewBag with facility, user and booking data and turns a
 * msg/Status pair from the query string into a TempData message. The two POST actions redirect
 * back to List with such a pair, so their outcome appears on the list page. RpcException status
 * codes are mapped to Error controller actions. A missing token stops every action before its
 * first remote call.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Mvc;
using SOLRITRA.Utility.Models;
using SOLRITRA.Web.Utility;

namespace SOLRITRA.Web.Controllers
{
    public class FacilityBookingController : Controller
    {
        /// <summary>
        /// Returns the access token from session, or throws when it is absent. It also copies the
        /// refresh token into ViewBag every time it runs, so List, which makes three calls, sets it
        /// three times.
        /// </summary>
        private object GetSessionData()
        {
            var token = HttpContext.Session.GetObject("accesstoken");
            ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");
            if (token != null)
            {
                return token;
            }
            else
            {
                // RedirectException is not an RpcException, so it passes through the catch blocks
                // of the actions below rather than being mapped to an Error page.
                throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
            }
        }


        /// <summary>
        /// Each using block calls Initial() on this one instance for a fresh channel; channels are
        /// not shared between calls.
        /// </summary>
        HttpConnect httpConnect = new HttpConnect();

        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status, DateTime FromDate, DateTime ToDate, Guid UserId,Guid FacilityId, StatusModel ListStatus, bool byFilter)
        {

            try
            {
                ViewBag.FBTabExpand = "is-expanded";
                ViewBag.FBMenuActiveL = "active";

                if (msg != null)
                {
                    // msg picks which TempData key receives the Status text. Any other value, such
                    // as "Error", stores nothing. For example, StatusUpdateFacilityBooking
                    // redirects with msg "Success", so its Status lands in TempData["Success"].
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
                // Read from session and sent as the ResidenceId of both booking queries below.
                var residenceId = HttpContext.Session.GetObject("residenceId");


                FacilityBookingVM facilityBooking = new FacilityBookingVM();


                // Facilities dropdown
                using (var channel = httpConnect.Initial())
                {
                    var client = new RpcFacility.RpcFacilityClient(channel);
                    var headers = new Metadata();
                    // GetSessionData runs while the header is built, so a missing token throws
                    // before GetAllFacilitiesAsync is sent.
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var input = new Empty();
                    var reply = await client.GetAllFacilitiesAsync(input, headers);

                    // The reply is fully awaited before shutdown, so the object stored in ViewBag
                    // does not depend on the open channel.
                    await channel.ShutdownAsync();

                    ViewBag.facilityLists = reply;
                }

                // users dropdown
                using (var channel = httpConnect.Initial())
                {
                    var client = new RpcUser.RpcUserClient(channel);
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var input = new Empty();
                    var reply = await client.GetAllUsersAsync(input, headers);

                    await channel.ShutdownAsync();

                    ViewBag.usersList = reply;
                }

                // list

                facilityBooking.FromDate = FromDate;
                facilityBooking.ToDate = ToDate;
                // A DateTime that was not supplied binds to its default value, whose year is 1;
                // the view model then shows the current time instead. Only the view model is
                // changed: the requests below still send the bound FromDate and ToDate.
                if (FromDate.Year == 1)
                {
                    facilityBooking.FromDate = DateTime.Now;

                }
                if (ToDate.Year == 1)
                {
                    facilityBooking.ToDate = DateTime.Now;
                }
                facilityBooking.UserId = UserId;
                facilityBooking.FacilityId = FacilityId;
                facilityBooking.Status = ListStatus;

                // With byFilter true the chosen ListStatus is sent. Otherwise the else branch
                // always asks for Pending bookings, whatever ListStatus holds.
                if (byFilter == true)
                {
                    using (var channel = httpConnect.Initial())
                    {
                        var client = new RpcFacilityBooking.RpcFacilityBookingClient(channel);
                        // The from and to dates travel in DateCreated and DateModified as strings
                        // from DateTime.ToString(), so their format follows the server's current
                        // culture.
                        var input = new FacilityBookingRequest()
                        {
                            ResidenceId = residenceId?.ToString(),
                            Status = ListStatus,
                            UserId = UserId.ToString(),
                            FacilityId = FacilityId.ToString(),
                            DateCreated = FromDate.ToString(),
                            DateModified = ToDate.ToString()
                        };
                        //merge token to header
                        var header = new Metadata();
                        header.Add("Authorization", $"Bearer {GetSessionData()}");

                        var reply = await client.GetAllFillterFacilityBookingsAsync(input, header);
                        await channel.ShutdownAsync();

                        ViewBag.FacilityBookingList = reply;

                        return View(facilityBooking);

                    }
                }
                else
                {
                    using (var channel = httpConnect.Initial())
                    {
                        var client = new RpcFacilityBooking.RpcFacilityBookingClient(channel);
                        // Same request as the filtered branch except that Status is fixed to
                        // Pending.
                        var input = new FacilityBookingRequest()
                        {
                            ResidenceId = residenceId?.ToString(),
                            Status = StatusModel.Pending,
                            UserId = UserId.ToString(),
                            FacilityId = FacilityId.ToString(),
                            DateCreated = FromDate.ToString(),
                            DateModified = ToDate.ToString()
                        };
                        //merge token to header
                        var header = new Metadata();
                        header.Add("Authorization", $"Bearer {GetSessionData()}");

                        var reply = await client.GetAllFillterFacilityBookingsAsync(input, header);
                        await channel.ShutdownAsync();

                        ViewBag.FacilityBookingList = reply;
                        return View(facilityBooking);
                    }
                }

            }
            catch (RpcException ex)
            {
                // PermissionDenied, Unknown and Unauthenticated each go to the Error action of the
                // same name; every other code goes to Unknown with "Internal Server Error."
                // appended. Status is built as detail then code, for example "Access denied
                // (PermissionDenied)".
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()})" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()})" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()})" });
                }
                else
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()}) Internal Server Error." });
                }
            }
        }

        //StatusUpdateFacilityBooking

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> StatusUpdateFacilityBooking(Guid fbId, SOLRITRA.Utility.Models.Status status)
        {
            // Updates one booking's status and redirects to List with the result as a message.
            try
            {
                using (var channel = httpConnect.Initial())
                {
                    var client = new RpcFacilityBooking.RpcFacilityBookingClient(channel);
                    // The cast from Status to StatusModel keeps the underlying number, so it
                    // relies on both enums giving each status the same value.
                    var input = new FacilityBookingRequest()
                    {
                        FacilityBookingId = fbId.ToString(),
                        Status = (StatusModel)status,
                    };
                    //merge token to header
                    var header = new Metadata();
                    header.Add("Authorization", $"Bearer {GetSessionData()}");

                    var reply = await client.StatusUpdateFacilityBookingAsync(input, header);
                    await channel.ShutdownAsync();
                    // IsOk chooses the message type: Success shows the server's Response text;
                    // Invalid shows the error, e.g. code 404 with message "Not found" becomes
                    // "(Error :404.) Not found".
                    if (reply.IsOk == true)
                    {
                        var Status = reply.Response;

                        // The anonymous property Status becomes the Status query parameter that
                        // List binds and places into TempData.
                        return RedirectToAction("List", new { msg = "Success", Status });
                    }
                    else
                    {
                        var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;

                        return RedirectToAction("List", new { msg = "Invalid", Status });
                    }

                }
            }
            catch (RpcException ex)
            {
                // Same mapping as List, except that unlisted codes return to the booking list as
                // an Invalid message instead of going to an Error page.
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()})" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()})" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()})" });
                }
                else
                {
                    return RedirectToAction("List", "FacilityBooking", new { msg = "Invalid", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()}) Internal Server Error." });
                }
            }

        }

        /// <summary>
        /// Deletes one booking by id and redirects to List, where the result appears under
        /// TempData["Delete"] or TempData["Invalid"].
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteFacilityBooking(Guid fbId)
        {
            try
            {
                using (var channel = httpConnect.Initial())
                {
                    var DeleteById = new RpcFacilityBooking.RpcFacilityBookingClient(channel);
                    // The delete call takes a lookup model that carries only the booking id.
                    var input = new FacilityBookingLookupModel()
                    {
                        FacilityBookingId = fbId.ToString()
                    };
                    //merge token to header
                    var header = new Metadata();
                    header.Add("Authorization", $"Bearer {GetSessionData()}");

                    var reply = await DeleteById.DeleteFacilityBookingAsync(input, header);
                    await channel.ShutdownAsync();
                    // Uses the same IsOk branching and error text format as
                    // StatusUpdateFacilityBooking, but reports success with msg "Delete".
                    if (reply.IsOk == true)
                    {
                        var Status = reply.Response;



                        return RedirectToAction("List", new { msg = "Delete", Status });
                    }
                    else
                    {
                        var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;

                        return RedirectToAction("List", new { msg = "Invalid", Status });
                    }

                }
            }
            catch (RpcException ex)
            {
                // PermissionDenied, Unknown and Unauthenticated go to their Error actions; any
                // other code sends the user back to the list with an Invalid message.
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()})" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()})" });
                }
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()})" });
                }
                else
                {
                    return RedirectToAction("List", "FacilityBooking", new { msg = "Invalid", Status = $"{ex.Status.Detail} ({ex.Status.StatusCode.ToString()}) Internal Server Error." });
                }
            }
        }
    }
}
