/*
 * Backs the visitor pages: List builds the filter form and, on request, the visitor list;
 * AjaxMethod returns a building's sold units as JSON; DeleteVisitor removes one visitor. Each
 * back-end call opens a gRPC channel from httpConnect, sends the session access token as a bearer
 * header, and shuts the channel down after the reply. DeleteVisitor reports back by redirecting to
 * List with msg and Status, which List copies into TempData. gRPC failures in List and
 * DeleteVisitor become redirects chosen by status code, while AjaxMethod catches nothing.
 */
using Grpc.Net.Client;
using Microsoft.AspNetCore.Mvc;
using SOLRITRA.Utility.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SOLRITRA.Web.Utility;

namespace SOLRITRA.Web.Controllers
{
    public class VisitorController: Controller
    {
        /// <summary>
        /// Every action takes its channel from this field's Initial and disposes it through using,
        /// so no channel outlives the action that opened it.
        /// </summary>
        HttpConnect httpConnect = new HttpConnect();

        /// <summary>
        /// Returns the access token string when the session holds one, which callers interpolate into
        /// the bearer header as text; otherwise throws a redirect to sign in.
        /// </summary>
        private object GetSessionData()
        {
            string? token = HttpContext.Session.GetObject<String>("accesstoken");
            // Set before the token check, so every caller also hands the refresh token to its
            // view, even when the method then throws.
            ViewBag.Refreshtoken = HttpContext.Session.GetObject<String>("refreshtoken");
            if (token != null)
            {
                return token;
            }
            // Thrown rather than returned, so it passes through the RpcException catches in List
            // and DeleteVisitor.
            throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
        }

        /// <summary>
        /// msg picks the TempData key that shows Status; the date, building, unit and status
        /// arguments fill the filter form, and byFilter decides whether visitors are fetched at
        /// all.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status, DateTime FromDate, DateTime ToDate, System.Guid Building, System.Guid Unit, string ListStatus, bool byFilter)
        {
            ViewBag.VTabExpand = "is-expanded";
            ViewBag.VMenuActiveL = "active";

            if (msg != null)
            {
                // Only these four msg values are kept; any other value leaves TempData untouched.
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

            // Read before the try so every back-end call below uses the same residence id; a
            // missing id is sent as an empty id.
            object? residenceId = HttpContext.Session.GetObject<object?>("residenceId");

            try
            {
                VisitorVM visitorVM = new VisitorVM();

                visitorVM.FromDate = FromDate;
                visitorVM.ToDate = ToDate;
                // Year 1 is DateTime's default, meaning no date was bound; the form then shows the
                // current time, while the filter request below still sends the unadjusted FromDate
                // and ToDate.
                if (FromDate.Year == 1)
                {
                    visitorVM.FromDate = DateTime.Now;
                }
                if (ToDate.Year == 1)
                {
                    visitorVM.ToDate = DateTime.Now;
                }
                visitorVM.Building = Building;
                visitorVM.Unit = Unit;
                visitorVM.ListStatus = ListStatus;

                using var channel = httpConnect.Initial();
                var findResidenceById = new RpcResidence.RpcResidenceClient(channel);
                ResidenceLookupModel input = new ResidenceLookupModel { ResidenceId = residenceId?.ToString() ?? "" };

                var headers = new Grpc.Core.Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var residence = await findResidenceById.GetResidenceByIdAsync(input, headers);

                // The residence reply is complete once awaited, so shutting the channel here
                // leaves the object stored in ViewBag below intact.
                await channel.ShutdownAsync();

                ViewBag.UnitList = residence;
                // Set first so the view always gets a VisitorsList, empty unless the filter branch
                // below replaces it.
                ViewBag.VisitorList = new VisitorsList();

                // Visitors are fetched only on a filtered request, over a second channel opened
                // after the first one was shut down.
                if (byFilter == true)
                {
                    using var channelVisitor = httpConnect.Initial();
                    var allVisitor = new RpcVisitor.RpcVisitorClient(channelVisitor);

                    // DateCreated and DateModified carry the filter range as date strings
                    // formatted by the current culture; a null ListStatus is sent as "0".
                    VisitorRequest visitorRequests = new VisitorRequest
                    {
                        DateCreated = FromDate.ToString(),
                        DateModified = ToDate.ToString(),
                        ResidenceId = residenceId?.ToString(),
                        BuildingId = Building.ToString(),
                        UnitId = Unit.ToString(),
                        Status = ListStatus == null ? "0" : ListStatus
                    };
                    var headersVisitor = new Grpc.Core.Metadata();
                    headersVisitor.Add("Authorization", $"Bearer {GetSessionData()}");
                    var visitorList = await allVisitor.FilterGetAllVisitorsAsync(visitorRequests, headersVisitor);

                    await channelVisitor.ShutdownAsync();
                    ViewBag.VisitorList = visitorList;
                }

                return View(visitorVM);
            }
            catch (Grpc.Core.RpcException ex)
            {
                // PermissionDenied, Unknown and Unauthenticated each go to the Error action of the
                // same name with detail and code, e.g. "Access denied (PermissionDenied)"; any
                // other code goes to Unknown with a longer suffix.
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
                    // The error page shows Status; redirecting to this same action would repeat the
                    // failing call.
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Looks up the sold units of buildingId and returns them as UnitVM items in JSON; when
        /// Items is null the result is an empty array.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> AjaxMethod(string buildingId)
        {
            using var channel = httpConnect.Initial();
            var allUnits = new RpcUnit.RpcUnitClient(channel);
            UnitListLookupModel input = new UnitListLookupModel { BuildingId = buildingId };

            var headers = new Grpc.Core.Metadata();
            headers.Add("Authorization", $"Bearer {GetSessionData()}");
            var unitList = await allUnits.GetSoldUnitListByIdAsync(input, headers);

            await channel.ShutdownAsync();

            List<UnitVM> unitVMList = new List<UnitVM>();

            if(unitList.Items != null)
            {
                foreach(UnitRequest unit in unitList.Items)
                {
                    UnitVM unitVM = new UnitVM();
                    // Guid.Parse throws FormatException if the service returns a unit id that is
                    // not a GUID, and nothing in this method catches it.
                    unitVM.UnitId = Guid.Parse(unit.UnitId);
                    // The label joins prefix, floor and number with hyphens, e.g. prefix "B",
                    // floor "3" and number "12" give "B-3-12".
                    unitVM.UnitPrefix = unit.UnitPrefix + "-" + unit.UnitFloorNumber + "-" + unit.UnitNumber;
                    unitVMList.Add(unitVM);

                }
            }

            return Json(unitVMList);
        }


        //Delete Visitor 
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteVisitor(Guid vId)
        {
            // vId is sent in its string form; each handled outcome ends in a redirect, either to
            // List with a message or to an Error page.
            try
            {
                using var channelVisitor = httpConnect.Initial();
                var DeleteById = new RpcVisitor.RpcVisitorClient(channelVisitor);
                VisitorLookupModel picModel = new VisitorLookupModel { VisitorId = vId.ToString() };
                var headers = new Grpc.Core.Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await DeleteById.DeleteVisitorAsync(picModel, headers);
                await channelVisitor.ShutdownAsync();

                // A reply that is not ok arrives without an RpcException, so its error code and
                // message reach List as an Invalid message, e.g. code 7 with message "x" gives
                // "(Error :7.) x".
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
            catch (Grpc.Core.RpcException ex)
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
                    // Unlike List, any other code returns to the list page with an Invalid message
                    // instead of an Error page.
                    return RedirectToAction("List", "Visitor", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }
    }
}
