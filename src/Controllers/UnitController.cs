/*
 * Serves the unit-management pages by calling remote gRPC services (residence, unit and user) and
 * passing their replies to views through ViewBag and TempData. Each action opens a fresh channel
 * from HttpConnect, attaches the session access token as a Bearer Authorization header, awaits one
 * call, shuts the channel down, then renders or redirects. Outcome messages travel between actions
 * as msg and Status route values, and the GET actions copy Status into the TempData slot named by
 * msg so the next page can show it. Write actions map RpcException status codes onto Error
 * controller pages, while read actions store the status code in ViewBag and still render their
 * view.
 */
using Grpc.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.CSharp;
using Newtonsoft.Json;
using SOLRITRA.Web.Models;
using SOLRITRA.Web.Utility;
using SOLRITRA.Utility.Models;

namespace SOLRITRA.Web.Controllers;

/// <summary>
/// Every action here builds its own channel and headers. No connection or token is cached between
/// requests apart from the HttpConnect instance.
/// </summary>
public class UnitController : Controller
{
    /// <summary>
    /// Initial() is called once per remote call, and each returned channel lives only inside its
    /// using block, so a channel is never reused across calls.
    /// </summary>
    HttpConnect httpConnect = new HttpConnect();
    /// <summary>
    /// Returns the access token kept in session and, as a side effect, copies the refresh token
    /// into ViewBag.Refreshtoken. With no access token it throws RedirectException carrying a
    /// redirect to Authentication/SignIn. That exception is not an RpcException, so no catch block
    /// in this controller handles it. Because the call sits inside the header interpolation, it
    /// throws before any remote call is made.
    /// </summary>
    private object? GetSessionData()
    {
        dynamic accessToken = HttpContext.Session.GetObject("accesstoken");
        ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");
        if (accessToken != null)
        {
            return accessToken;
        }
        throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
    }

    [HttpGet]
    public async Task<IActionResult> Add(string? msg, string? Status)
    {
        // These ViewBag flags are read by the view to mark the open tab and active menu entry.
        // Each action sets one UnMenuActive variant (A, L or R) to pick which entry is
        // highlighted.
        ViewBag.UnTabExpand = "is-expanded";
        ViewBag.UnMenuActiveA = "active";

        // Only the four known msg values are copied. A null or unknown msg leaves TempData
        // untouched. For example, msg=Update with Status "Saved" puts "Saved" under
        // TempData["Update"] for the view to display.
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
        try
        {
            using (var channel = httpConnect.Initial())
            {
                var allResidence = new RpcResidence.RpcResidenceClient(channel);
                Metadata headers = new Metadata();
                // The header value is "Bearer " followed by the session token's string form; the
                // services use it to authorise the call.
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                Empty Empty = new Empty();
                var residenceList = await allResidence.GetAllResidencesAsync(Empty, headers);
                // The channel is shut down explicitly after the reply arrives and before the using
                // block disposes it.
                await channel.ShutdownAsync();
                ViewBag.residenceLists = residenceList;
            }
        }
        catch(RpcException ex){
            // On failure, residenceLists holds a StatusCode instead of a residence list, so the
            // view has to cope with either shape.
            ViewBag.residenceLists = ex.Status.StatusCode;
        }
        return View();
    }

    /// <summary>
    /// Loads one residence by rId for the unit-generation form. If no building is both Active and
    /// still without units, there is nothing left to generate. In that case the user is sent on to
    /// Add, carrying msg=Success and the incoming Status. So after the POST that fills the last
    /// pending building, the success text ends up shown on Add.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> View(string? msg, string? Status, Guid rId)
    {
        ViewBag.UnTabExpand = "is-expanded";
        ViewBag.UnMenuActiveA = "active";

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
        try
        {
            using (var channel = httpConnect.Initial())
            {
                var findResidenceById = new RpcResidence.RpcResidenceClient(channel);
                ResidenceLookupModel input = new ResidenceLookupModel
                {
                    ResidenceId = rId.ToString()
                };
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                ResidenceRequest residence = await findResidenceById.GetResidenceByIdAsync(input, headers);
                await channel.ShutdownAsync();
                if (residence != null)
                {
                    // Counts buildings that are Active and have IsUnitCreated false. Example:
                    // three buildings, one inactive, one already with units and one active without
                    // units, gives a count of 1 and the form renders. A count of 0 triggers the
                    // redirect.
                    var activeBuilding = residence.ResBuilding.Where(x => x.Status == StatusModel.Active && x.IsUnitCreated == false).Count();
                    if (activeBuilding <= 0)
                    {
                        return RedirectToAction("Add", "Unit", new { msg = "Success", Status });
                    }
                }
                ViewBag.residenceInfo = residence;
            }
        }
        catch(RpcException ex){
            // The error code goes into residenceLists, so residenceInfo stays unset when the
            // lookup fails.
            ViewBag.residenceLists = ex.Status.StatusCode;
        }
        return View();
    }

    /// <summary>
    /// Takes the generated unit names for one building and inserts them all in a single InsertUnit
    /// call. Outcomes of that call come back as JSON with redirectToUrl for the page script to
    /// follow. An RpcException instead returns an ordinary redirect.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> View(GetUnits model)
    {
        try
        {
            UnitRequestList unitRequestList = new UnitRequestList();
            unitRequestList.BuildingId= model.BuildingId.ToString();
            // When Units is null, the request still goes out with only BuildingId and an empty
            // Items list.
            if (model.Units != null)
            {
                foreach (var list in model.Units)
                {
                    // Each name must split on "-" into at least three parts: prefix, floor and
                    // number. Example: "A-03-12" gives prefix "A", floor "03" and number "12".
                    // Parts after the third are ignored. With fewer than three parts the index
                    // access throws an IndexOutOfRangeException, which the RpcException handler
                    // does not catch.
                    var splitUnitName = list.Split("-");
                    UnitRequest unitRequest = new UnitRequest();
                    unitRequest.UnitPrefix = splitUnitName[0];
                    unitRequest.UnitFloorNumber = splitUnitName[1];
                    unitRequest.UnitNumber = splitUnitName[2];
                    // Every newly inserted unit starts in the UnSold state.
                    unitRequest.UnitStatus = UnitStatusModel.UnSold;
                    unitRequestList.Items.Add(unitRequest);
                }
            }
            using (var channel = httpConnect.Initial())
            {
                var addUnit = new RpcUnit.RpcUnitClient(channel);
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await addUnit.InsertUnitAsync(unitRequestList, headers);
                await channel.ShutdownAsync();
                if (reply.IsOk)
                {
                    var Status = reply.Response;
                    // The service's response text travels back as Status to the View GET action.
                    // That action shows it and may forward it on to Add.
                    return Json(new { redirectToUrl = Url.Action("View", "Unit", new { msg = "Success", Status, rId = model.ResidenceId }) });
                }
                else
                {
                    // Builds text of the form "(Error :<code>.) <message>" from the service's
                    // error reply, and the view shows it under the Invalid key.
                    var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                    return Json(new { redirectToUrl = Url.Action("View", "Unit", new { msg = "Invalid", Status, rId = model.ResidenceId }) });
                }
            }
        }
        catch (RpcException ex)
        {
            // RpcException status codes are routed as follows. PermissionDenied, Unknown and
            // Unauthenticated each go to the matching Error action, with the detail and code as
            // Status. Any other code goes back to a page with msg=Invalid.
            if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
            {
                return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
            {
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
            {
                return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else
            {
                // For codes not matched above, this action sends the user to Facility/Add rather
                // than to a Unit page.
                return RedirectToAction("Add", "Facility", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ") Internal Server Error." });
            }
        }
    }

    /// <summary>
    /// Runs three independent remote calls in order: all users, the session residence's available
    /// parking, then the unit itself by uId. A failure in either of the first two only records a
    /// status code and the method carries on. Only the unit lookup can redirect away. Its reply
    /// fills the UnitVM that the view edits.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Edit(string? msg, string? Status, Guid uId, Guid bId, string? fromRequest)
    {
        UnitVM unit = new UnitVM();
        ViewBag.UnTabExpand = "is-expanded";
        ViewBag.UnMenuActiveL = "active";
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
        try
        {
            using (var channel = httpConnect.Initial())
            {
                var allUsers = new RpcUser.RpcUserClient(channel);
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                Empty Empty = new Empty();
                var users = await allUsers.GetAllUsersAsync(Empty, headers);
                await channel.ShutdownAsync();
                ViewBag.userLists = users;
                // BId and fromRequest are passed to the view so the POST can return to this
                // building's unit list or continue to Accounts.
                ViewBag.BId = bId;
                ViewBag.fromRequest = fromRequest;
            }
        }
        catch (RpcException ex)
        {
            ViewBag.userLists = ex.Status.StatusCode;
        }
        try
        {
            // The residence comes from session, not from the request. It is the same key that List
            // and UnitRequest read.
            var residenceId = HttpContext.Session.GetObject("residenceId");
            using (var channel = httpConnect.Initial())
            {
                var findResidenceById = new RpcResidence.RpcResidenceClient(channel);
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var input = new ResidenceLookupModel
                {
                    ResidenceId = residenceId.ToString()
                };
                var userParkingLists = await findResidenceById.GetResidenceAvailableParkingListForuserByIdAsync(input, headers);
                await channel.ShutdownAsync();
                ViewBag.userParkingLists = userParkingLists;
            }
        }
        catch (RpcException ex)
        {
            ViewBag.userLists = ex.Status.StatusCode;
        }
        try
        {
            using (var channel = httpConnect.Initial())
            {
                var getUnitsById = new RpcUnit.RpcUnitClient(channel);
                UnitLookupModel input = new UnitLookupModel()
                {
                    UnitId = uId.ToString()
                };
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                UnitRequest unitRequest = await getUnitsById.GetUnitByIdAsync(input, headers);
                await channel.ShutdownAsync();
                ViewBag.unit = unitRequest;
                // A null Error means the unit was found. Any service-reported error sends the user
                // to List with that message under Invalid.
                if (unitRequest.Error == null)
                {
                    unit.UnitId = Guid.Parse(unitRequest.UnitId);
                    // An empty UserId means no user is assigned, and unit.UserId keeps its default
                    // value.
                    if (unitRequest.UserId != "")
                        unit.UserId = Guid.Parse(unitRequest.UserId);
                    unit.UnitPrefix = unitRequest.UnitPrefix;
                    unit.UnitFloorNumber = unitRequest.UnitFloorNumber;
                    unit.UnitNumber = unitRequest.UnitNumber;
                    unit.IsPrimary = unitRequest.IsPrimary;
                    unit.UnitRole = unitRequest.UnitRole;
                    unit.UnitFurnishType = unitRequest.UnitFurnishType;
                    unit.UnitType = unitRequest.UnitType;
                    // Lease dates are parsed only for LeaseHold units. For other types, LeaseFrom
                    // and LeaseTo keep their defaults.
                    if (unit.UnitType == SOLRITRA.Utility.Models.UnitType.LeaseHold)
                    {
                        unit.LeaseFrom = Convert.ToDateTime(unitRequest.LeaseFrom);
                        unit.LeaseTo = Convert.ToDateTime(unitRequest.LeaseTo);
                    }
                    unit.UnitPrice = unitRequest.UnitPrice;
                    unit.NumberOfBedRoom = unitRequest.NumberOfBedRoom;
                    unit.NumberOfBathroom = unitRequest.NumberOfBathroom;
                    unit.Description = unitRequest.Description;
                    unit.UnitStatus = unitRequest.UnitStatus;
                    // The sold date is converted from its string form whatever the unit's status
                    // is.
                    unit.UnitSoldDate = Convert.ToDateTime(unitRequest.UnitSoldDate);
                }
                else
                    return RedirectToAction("List", "Unit", new { msg = "Invalid", Status = unitRequest.Error.Message });
            }
        }
        catch (RpcException ex)
        {
            if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
            {
                return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
            {
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
            {
                return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else
            {
                return RedirectToAction("List", "Unit", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ") Internal Server Error." });
            }
        }
        return View(unit);
    }

    /// <summary>
    /// Maps the posted UnitVM back into a UnitRequest, turning Guids and dates into strings, and
    /// sends it as one UpdateUnit call. Where the user lands depends on FromRequest and on whether
    /// the update succeeded. An RpcException goes through the same status-code mapping as the other
    /// write actions.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Edit(UnitVM unit)
    {
        ViewBag.UnTabExpand = "is-expanded";
        ViewBag.UnMenuActiveL = "active";
        try
        {
            var unitRequest = new UnitRequest
            {
                UnitId = unit.UnitId.ToString(),
                UserId = unit.UserId.ToString(),
                BuildingId = unit.BuildingId.ToString(),
                UnitNumber = unit.UnitNumber,
                IsPrimary = unit.IsPrimary,
                UnitRole = unit.UnitRole,
                UnitFurnishType = unit.UnitFurnishType,
                UnitType = unit.UnitType,
                UnitStatus = unit.UnitStatus,
                LeaseFrom = unit.LeaseFrom.ToString(),
                LeaseTo = unit.LeaseTo.ToString(),
                UnitPrice = unit.UnitPrice,
                NumberOfBathroom = unit.NumberOfBathroom,
                NumberOfBedRoom = unit.NumberOfBedRoom,
                Description = unit.Description,
                UnitSoldDate = Convert.ToString(unit.UnitSoldDate)
            };

            using (var channel = httpConnect.Initial())
            {
                var modifyUnitById = new RpcUnit.RpcUnitClient(channel);
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await modifyUnitById.UpdateUnitAsync(unitRequest, headers);
                await channel.ShutdownAsync();

                if (reply.IsOk)
                {
                    var Status = reply.Response;
                    // FromRequest "yes" marks an edit that started from the request flow. On
                    // success it continues to Accounts/Add for this unit, and the Status text is
                    // not passed along. Otherwise the user returns to ViewUnit for the unit's
                    // building.
                    if (unit.FromRequest == "yes")
                    {
                        return RedirectToAction("Add", "Accounts", new { uId = unit.UnitId });
                    }
                    else
                    {
                        return RedirectToAction("ViewUnit", new { msg = "Update", Status, bId = unit.BuildingId });
                    }
                }
                else
                {
                    var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                    return RedirectToAction("ViewUnit", new { msg = "Invalid", Status, bId = unit.BuildingId });
                }
            }
        }
        catch (RpcException ex)
        {
            if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
            {
                return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
            {
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
            {
                return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else
            {
                // For unmatched codes the user is returned to this building's unit list with the
                // error under Invalid.
                return RedirectToAction("ViewUnit", "Unit", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ") Internal Server Error.", bId = unit.BuildingId });
            }
        }
    }

    /// <summary>
    /// Loads all residences for the unit list page. It also exposes the session residenceId and
    /// role as strings; a missing session value stays null through the ?. operator.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> List(string? msg, string? Status)
    {
        ViewBag.UnTabExpand = "is-expanded";
        ViewBag.UnMenuActiveL = "active";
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
        try
        {
            using (var channel = httpConnect.Initial())
            {
                var allResidence = new RpcResidence.RpcResidenceClient(channel);
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                Empty Empty = new Empty();
                var residenceList = await allResidence.GetAllResidencesAsync(Empty, headers);
                await channel.ShutdownAsync();
                ViewBag.residenceLists = residenceList;
                var residenceId = HttpContext.Session.GetObject("residenceId");
                // The view receives the session residence id and role as strings, or null when
                // they are absent from session.
                ViewBag.ResidenceId = residenceId?.ToString();
                var role = HttpContext.Session.GetObject("role");
                ViewBag.role = role?.ToString();
            }
        }
        catch (RpcException ex)
        {
            ViewBag.residenceLists = ex.Status.StatusCode;
        }
        return View();
    }

    /// <summary>
    /// Loads one residence by rId for the building overview. Unlike View, it never redirects when
    /// every building already has units.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> ViewBuilding(string? msg, string? Status, Guid rId)
    {
        ViewBag.UnTabExpand = "is-expanded";
        ViewBag.UnMenuActiveL = "active";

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
        try
        {
            using (var channel = httpConnect.Initial())
            {
                var findResidenceById = new RpcResidence.RpcResidenceClient(channel);
                ResidenceLookupModel input = new ResidenceLookupModel
                {
                    ResidenceId = rId.ToString()
                };
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                ResidenceRequest residence = await findResidenceById.GetResidenceByIdAsync(input, headers);
                await channel.ShutdownAsync();
                ViewBag.residenceInfo = residence;
            }
        }
        catch (RpcException ex)
        {
            // A failure is written to residenceLists, so residenceInfo is left unset on this page.
            ViewBag.residenceLists = ex.Status.StatusCode;
        }
        return View();
    }

    /// <summary>
    /// Lists the units of building bId through GetUnitListById and hands the UnitsList to the view.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> ViewUnit(string? msg, string? Status, Guid bId)
    {
        ViewBag.UnTabExpand = "is-expanded";
        ViewBag.UnMenuActiveL = "active";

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
        try
        {
            using (var channel = httpConnect.Initial())
            {
                var getUnitsById = new RpcUnit.RpcUnitClient(channel);
                UnitListLookupModel input = new UnitListLookupModel()
                {
                    BuildingId = bId.ToString()
                };
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                UnitsList units = await getUnitsById.GetUnitListByIdAsync(input, headers);
                await channel.ShutdownAsync();
                ViewBag.unitInfo = units;
            }
        }
        catch (RpcException ex)
        {
            // On failure, unitInfo holds the StatusCode in place of the list.
            ViewBag.unitInfo = ex.Status.StatusCode;
        }
        return View();
    }

    /// <summary>
    /// Lists the units for the residence held in session, passing it as ResidentId.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> UnitRequest(string? msg, string? Status)
    {
        ViewBag.UnTabExpand = "is-expanded";
        ViewBag.UnMenuActiveR = "active";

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
        var residenceId = HttpContext.Session.GetObject("residenceId");
        try
        {
            using (var channel = httpConnect.Initial())
            {
                var getResUnitsById = new RpcUnit.RpcUnitClient(channel);
                ResidentUnitListLookupModel input = new ResidentUnitListLookupModel()
                {
                    ResidentId = residenceId?.ToString() ?? "",
                };
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                UnitsList units = await getResUnitsById.GetResidentUnitListByIdAsync(input, headers);
                await channel.ShutdownAsync();
                ViewBag.unitInfo = units;
            }
        }
        catch (RpcException ex)
        {
            ViewBag.unitInfo = ex.Status.StatusCode;
        }
        return View();
    }

    /// <summary>
    /// Deletes one unit by uId after the antiforgery token is validated. The bId argument is used
    /// only to return to that building's unit list. Both the success and service-error outcomes
    /// redirect to ViewUnit with the reply text.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteUnit(Guid uId, Guid bId)
    {
        try
        {
            using (var channel = httpConnect.Initial())
            {
                var DeleteById = new RpcUnit.RpcUnitClient(channel);
                UnitLookupModel input = new UnitLookupModel
                {
                    UnitId = uId.ToString()
                };
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await DeleteById.DeleteUnitAsync(input, headers);
                await channel.ShutdownAsync();
                if (reply.IsOk)
                {
                    var Status = reply.Response;
                    return RedirectToAction("ViewUnit", new { msg = "Delete", Status, bId });
                }
                else
                {
                    var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                    return RedirectToAction("ViewUnit", new { msg = "Invalid", Status, bId });
                }
            }
        }
        catch (RpcException ex)
        {
            if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
            {
                return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
            {
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
            {
                return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else
            {
                return RedirectToAction("ViewUnit", "Unit", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ") Internal Server Error.", bId });
            }
        }
    }

    /// <summary>
    /// Deletes every unit of building bId in one DeleteAllUnit call. The user is then returned to
    /// ViewBuilding for residence rId, which is used only for that redirect.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> DeleteAllUnit(Guid bId, Guid rId)
    {
        try
        {
            using (var channel = httpConnect.Initial())
            {
                var DeleteById = new RpcUnit.RpcUnitClient(channel);
                UnitListLookupModel input = new UnitListLookupModel
                {
                    BuildingId = bId.ToString()
                };
                Metadata headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await DeleteById.DeleteAllUnitAsync(input, headers);
                await channel.ShutdownAsync();
                if (reply.IsOk)
                {
                    var Status = reply.Response;
                    return RedirectToAction("ViewBuilding", new { msg = "Delete", Status, rId });
                }
                else
                {
                    var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                    return RedirectToAction("ViewBuilding", new { msg = "Invalid", Status, rId });
                }
            }
        }
        catch (RpcException ex)
        {
            if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
            {
                return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
            {
                return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
            {
                return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = (ex.Status.Detail + " (" + ex.Status.StatusCode + ")") });
            }
            else
            {
                return RedirectToAction("ViewBuilding", "Unit", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode + ") Internal Server Error.", rId });
            }
        }
    }

    /// <summary>
    /// Binding model for the unit-generation POST. Each Units entry uses the "prefix-floor-number"
    /// form. BuildingId selects where the units are inserted, and ResidenceId is used only to build
    /// the return URL.
    /// </summary>
    public class GetUnits
    {
        public string[]? Units { get; set; }
        public Guid BuildingId { get; set; }
        public Guid ResidenceId { get; set; }
    }
}
