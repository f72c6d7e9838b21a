/*
 * Serves the building pages by forwarding each request to a remote building service over gRPC and
 * turning the replies into views or redirects. Every action gets the access token through
 * GetSessionData, opens a channel from the shared HttpConnect, calls one RpcBuilding method with a
 * Bearer header, then shuts the channel down. Outcomes pass between actions as msg and Status
 * query values. Add and List copy these into TempData under the key named by msg so the view can
 * show a banner. Failed gRPC calls are sorted by status code into redirects to the Error
 * controller or back to a building page.
 */
using Grpc.Core;
using Microsoft.AspNetCore.Mvc;
using SOLRITRA.Utility;
using SOLRITRA.Utility.Models;
using SOLRITRA.Web.Utility;

namespace SOLRITRA.Web.Controllers
{
    public class BuildingController : Controller
    {
        /// <summary>
        /// One instance per controller instance that only hands out channels through Initial();
        /// each action opens its own channel, and its using declaration disposes that channel
        /// before the action returns.
        /// </summary>
        HttpConnect httpConnect = new HttpConnect();

        //Set token data
        private object? GetSessionData()
        {
            // Returns the session access token for the Bearer header, and copies the refresh token
            // into ViewBag on every call. With no access token it throws RedirectException
            // carrying a redirect to Authentication/SignIn. That exception is not an RpcException,
            // so the catch blocks in the actions never intercept it.
            var AccessToken = this.HttpContext.Session.GetObject("accesstoken");
            ViewBag.Refreshtoken = this.HttpContext.Session.GetObject("refreshtoken");

            if (AccessToken != null)
                return AccessToken;
            else
                throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
        }

        /// <summary>
        /// Shows the add/edit form. An empty bId yields a blank BuildingVM, which the POST treats
        /// as an insert. A non-empty bId loads that building, so the POST later takes its update
        /// branch.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid bId)
        {
            BuildingVM buildingVM = new();

            ViewBag.BTabExpand = "is-expanded";
            ViewBag.BMenuActiveA = "active";

            // msg picks the TempData key and Status supplies its text: msg=Success, Status=Saved
            // sets TempData["Success"] to "Saved". A null or unlisted msg matches no case and sets
            // nothing.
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

            if (bId != Guid.Empty)
            {
                try
                {
                    using var channel = httpConnect.Initial();
                    var BuildingBy = new RpcBuilding.RpcBuildingClient(channel);
                    var input = new BuildingLookupModel()
                    {
                        BuildingId = bId.ToString(),
                    };

                    var headers = new Metadata();
                    // GetSessionData runs here inside the try, so a missing token stops the action
                    // before any gRPC call is sent.
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await BuildingBy.GetBuildingByIdAsync(input, headers);

                    // Shutdown runs only after the reply has been awaited. If the call throws,
                    // this line is skipped, but the using declaration still disposes the channel.
                    await channel.ShutdownAsync();

                    // The service reports a business failure through Error rather than an
                    // exception. In that case no form is shown, and the user lands on List with
                    // the message as an Invalid banner.
                    if (reply.Error == null)
                    {
                        // Guid.Parse needs the reply's BuildingId to be a GUID string; the other
                        // fields copy straight into the view model.
                        buildingVM.BuildingId = Guid.Parse(reply.BuildingId);
                        buildingVM.BuildingName = reply.BuildingName;
                        buildingVM.BuildingPrefix = reply.BuildingPrefix;
                        buildingVM.TotalFloor = reply.TotalFloor;
                        buildingVM.UnitPerFloor = reply.UnitPerFloor;
                        buildingVM.Description = reply.Description;
                        buildingVM.Status = reply.Status;
                    }
                    else
                        return RedirectToAction("List", "Building", new { msg = "Invalid", Status = reply.Error.Message });
                }
                catch (Grpc.Core.RpcException ex)
                {
                    // Each handled code redirects to the Error action of the same name. Status is
                    // Detail plus the code name, so Detail "no role" with PermissionDenied gives
                    // "no role (PermissionDenied)". Any other code returns to List with " Internal
                    // Server Error." appended.
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    else
                        return RedirectToAction("List", "Building", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }

            return View(buildingVM);
        }

        //Add form
        [HttpPost]
        public async Task<IActionResult> Add(BuildingVM buildingVM)
        {
            // ViewBag is empty on each new request, so the menu flags are set again. An empty
            // BuildingId means the form was not loaded from an existing building, so the fields
            // are inserted. Otherwise the same fields plus the id are sent as an update.
            ViewBag.BTabExpand = "is-expanded";
            ViewBag.BMenuActiveA = "active";

            if (buildingVM.BuildingId == Guid.Empty)
            {
                // BuildingId is left unset on insert.
                BuildingRequest inputs = new()
                {
                    BuildingName = buildingVM.BuildingName,
                    BuildingPrefix = buildingVM.BuildingPrefix,
                    TotalFloor = buildingVM.TotalFloor,
                    UnitPerFloor = buildingVM.UnitPerFloor,
                    Description = buildingVM.Description,
                    Status = buildingVM.Status
                };

                try
                {
                    using var channel = httpConnect.Initial();
                    var BuildingsRegister = new RpcBuilding.RpcBuildingClient(channel);

                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await BuildingsRegister.InsertBuildingAsync(inputs, headers);

                    await channel.ShutdownAsync();

                    // An insert success returns to a blank Add form with a Success banner, while a
                    // failed reply goes to List.
                    if (reply.IsOk)
                    {
                        var Status = reply.Response;
                        return RedirectToAction("Add", new { msg = "Success", Status = Status });
                    }
                    else
                    {
                        // Code 3 with Message "Duplicate prefix" gives "(Error :3.) Duplicate
                        // prefix".
                        var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                        return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                    }
                }
                catch (Grpc.Core.RpcException ex)
                {
                    // Same mapping as the GET Add, except unmatched codes go back to Add instead
                    // of List.
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    else
                        return RedirectToAction("Add", "Building", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
            else
            {
                BuildingRequest inputs = new()
                {
                    BuildingId = buildingVM.BuildingId.ToString(),
                    BuildingName = buildingVM.BuildingName,
                    BuildingPrefix = buildingVM.BuildingPrefix,
                    TotalFloor = buildingVM.TotalFloor,
                    UnitPerFloor = buildingVM.UnitPerFloor,
                    Description = buildingVM.Description,
                    Status = buildingVM.Status
                };

                try
                {
                    using var channel = httpConnect.Initial();
                    var BuildingsUpdate = new RpcBuilding.RpcBuildingClient(channel);

                    var headers = new Metadata();

                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    var reply = await BuildingsUpdate.UpdateBuildingAsync(inputs, headers);

                    await channel.ShutdownAsync();

                    // The targets are the reverse of insert. Success goes to List with an Update
                    // banner, and a failed reply goes to Add. That redirect carries no bId, so the
                    // form opens blank.
                    if (reply.IsOk)
                    {
                        var Status = reply.Response;
                        return RedirectToAction("List", new { msg = "Update", Status = Status });
                    }
                    else
                    {
                        var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;
                        return RedirectToAction("Add", new { msg = "Invalid", Status = Status });
                    }
                }
                catch (Grpc.Core.RpcException ex)
                {
                    // Same mapping as the insert branch; unmatched codes return to a blank Add
                    // form.
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                        return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                        return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                        return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                    else
                        return RedirectToAction("Add", "Building", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }

        //Show data in table
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status)
        {
            // Sets BMenuActiveL rather than BMenuActiveA, then copies any msg/Status banner the
            // same way Add does.
            ViewBag.BTabExpand = "is-expanded";
            ViewBag.BMenuActiveL = "active";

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
                using var channel = httpConnect.Initial();
                var BuildingList = new RpcBuilding.RpcBuildingClient(channel);
                // GetAllBuildings takes an Empty message, so no filter or paging values are sent.
                var input = new Empty();
                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await BuildingList.GetAllBuildingsAsync(input, headers);

                await channel.ShutdownAsync();
                // The whole reply goes to the view through ViewBag rather than as the model, which
                // is why View() is returned without a model.
                ViewBag.BuildingLists = reply;

                return View();
            }
            catch (Grpc.Core.RpcException ex)
            {
                // Unmatched codes go to Error/Unknown rather than back to List, because
                // redirecting to List would repeat the same failing call.
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                else
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }
        }

        //To delete the data by id
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteBuilding(Guid bId)
        {
            // Deletes by id. A reply always ends in a redirect to List, with a Delete banner on
            // success or an Invalid one on a failed reply. The anti-forgery attribute makes the
            // framework reject posts without a valid token before this runs. An empty bId is still
            // sent as its string form.
            try
            {
                using var channel = httpConnect.Initial();
                var DeleteById = new RpcBuilding.RpcBuildingClient(channel);
                var input = new BuildingLookupModel()
                {
                    BuildingId = bId.ToString(),

                };

                var headers = new Metadata();
                headers.Add("Authorization", $"Bearer {GetSessionData()}");
                var reply = await DeleteById.DeleteBuildingAsync(input, headers);

                await channel.ShutdownAsync();
                if (reply.IsOk)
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
                // Same status mapping; unmatched codes return to List with an Invalid banner.
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });
                else
                    return RedirectToAction("List", "Building", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }
        }
    }
}
