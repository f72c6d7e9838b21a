/*
 * Serves the residence pages of a web app by passing each request on to gRPC back-end services and
 * turning the replies into views, file downloads or redirects. Each action gets a channel from
 * httpConnect and builds an Authorization header from the session's access token through
 * GetSessionData. It then makes one call, shuts the channel down and puts the result in ViewBag or
 * a view model. Outcomes travel between actions as msg and Status route values, which the
 * receiving GET action copies into TempData under the key named by msg. An RpcException with code
 * PermissionDenied, Unknown or Unauthenticated always leads to the matching action on the Error
 * controller; other codes send the user back to a residence or visitor page.
 */
using Grpc.Core;
using Newtonsoft.Json;
using SOLRITRA.Utility.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using Google.Protobuf;
using System.Threading.Tasks;
using SOLRITRA.Web.Utility;
using QRCoder;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;
using Microsoft.AspNetCore.Hosting.Server;
using Grpc.Net.Client;

namespace SOLRITRA.Web.Controllers
{
    /// <summary>
    /// Every action that calls the back end needs an "accesstoken" entry in the session; without
    /// it, GetSessionData stops the action before any RPC is sent.
    /// </summary>
    public class ResidenceController : Controller
    {
        /// <summary>
        /// One helper per controller instance. Each action takes the channel returned by Initial()
        /// into a using declaration, so the channel is disposed when that scope ends, even when the
        /// call throws.
        /// </summary>
        HttpConnect httpConnect = new HttpConnect();

        /// <summary>
        /// Returns the session's access token for the Bearer header and also copies the refresh
        /// token into ViewBag.Refreshtoken for the view. When no access token is stored it throws
        /// RedirectException carrying a redirect to Authentication/SignIn instead of returning
        /// null, so no header is ever built from a missing token.
        /// </summary>
        private object GetSessionData()
        {
            object? accessToken = HttpContext.Session.GetObject("accesstoken");
            ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");
            if (accessToken != null)
            {
                return accessToken;
            }
            throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
        }

        /// <summary>
        /// Shows the add/edit form. msg and Status arrive from redirects by other actions. A
        /// non-empty resId switches the form to edit mode by loading that residence, while
        /// Guid.Empty (no resId in the query) leaves a blank ResidenceVM for a new entry.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid resId)
        {
            ResidenceVM residenceVM = new();
            ViewBag.RTabExpand = "is-expanded";
            ViewBag.RMenuActiveA = "active";
            // Only the four known msg values are copied into TempData, under a key equal to msg.
            // For example, msg "Update" with Status "Saved" sets TempData["Update"] = "Saved"; any
            // other msg is ignored.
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
            // The three lookup lists used by the form are fetched one after another, each in its
            // own try, so a failure in one stops neither the others nor the edit load below.
            try
            {
                using var channel = httpConnect.Initial();

                RpcFacility.RpcFacilityClient allFacility = new(channel);

                // GetSessionData runs here, after the channel was created; if it throws, the using
                // declaration still disposes the channel.
                Metadata headers = new()
                    {
                        { "Authorization", $"Bearer {GetSessionData()}" }
                    };

                Empty empty = new();

                FacilitiesList facilityList = await allFacility.GetAllFacilitiesAsync(empty, headers);

                // ShutdownAsync is reached only on success; after an RpcException the channel is
                // released by disposal alone.
                await channel.ShutdownAsync();

                ViewBag.facilityLists = facilityList;
            }
            catch (RpcException e)
            {
                // On failure ViewBag.facilityLists holds a StatusCode instead of a FacilitiesList,
                // so the view has to tell the two types apart. BuildingLists and ManagementLists
                // below follow the same rule.
                ViewBag.facilityLists = e.Status.StatusCode;
            }

            try
            {
                using var channel = httpConnect.Initial();

                RpcBuilding.RpcBuildingClient allBuilding = new(channel);

                Metadata headers = new()
                    {
                        { "Authorization", $"Bearer {GetSessionData()}" }
                    };

                Empty empty = new();

                BuildingsList buildingLists = await allBuilding.GetAllBuildingsAsync(empty, headers);

                await channel.ShutdownAsync();

                ViewBag.BuildingLists = buildingLists;
            }
            catch (RpcException e)
            {
                ViewBag.BuildingLists = e.Status.StatusCode;
            }

            try
            {
                using var channel = httpConnect.Initial();

                RpcManagement.RpcManagementClient allManagement = new(channel);

                Metadata headers = new()
                    {
                        { "Authorization", $"Bearer {GetSessionData()}" }
                    };

                Empty empty = new();

                ManagementsList managementLists = await allManagement.GetAllManagementsAsync(empty, headers);

                await channel.ShutdownAsync();

                ViewBag.ManagementLists = managementLists;
            }
            catch (RpcException e)
            {
                ViewBag.ManagementLists = e.Status.StatusCode;
            }

            // Edit mode: fetch the residence and copy it field by field into the view model that
            // the form is rendered from.
            if (resId != Guid.Empty)
            {
                try
                {
                    using var channel = httpConnect.Initial();

                    RpcResidence.RpcResidenceClient allResidence = new(channel);

                    ResidenceLookupModel ResidenceLookupModel = new()
                    {
                        ResidenceId = resId.ToString()
                    };

                    Metadata headers = new()
                    {
                        { "Authorization", $"Bearer {GetSessionData()}" }
                    };

                    // Same lookup that GetQrcodeById makes; here the reply feeds the edit form.
                    ResidenceRequest residenceInfo = await allResidence.GetResidenceByIdAsync(ResidenceLookupModel, headers);

                    await channel.ShutdownAsync();

                    // The service reports an application error through a non-null Error in the
                    // reply rather than through an RpcException, and only a reply without one is
                    // mapped.
                    if (residenceInfo.Error == null)
                    {
                        // Guid.Parse throws FormatException if the reply's id is not a GUID. That
                        // exception is not an RpcException, so the catch below does not handle it;
                        // the same holds for the ManagementId, facility and building ids.
                        residenceVM.ResidenceId = Guid.Parse(residenceInfo.ResidenceId);
                        residenceVM.ResidenceName = residenceInfo.ResidenceName;
                        residenceVM.ResidenceType = residenceInfo.ResidenceType;
                        residenceVM.PhoneNumber = residenceInfo.PhoneNumber;
                        residenceVM.OfficeNumber = residenceInfo.OfficeNumber;
                        residenceVM.EmailAddress = residenceInfo.EmailAddress;
                        residenceVM.Address1 = residenceInfo.Address1;
                        residenceVM.Address2 = residenceInfo.Address2;
                        residenceVM.City = residenceInfo.City;
                        residenceVM.State = residenceInfo.State;
                        residenceVM.ZipCode = residenceInfo.ZipCode;
                        residenceVM.Country = residenceInfo.Country;
                        residenceVM.Description = residenceInfo.Description;
                        residenceVM.Status = residenceInfo.Status;
                        residenceVM.Price = residenceInfo.Price;
                        residenceVM.Management = Guid.Parse(residenceInfo.ManagementId);
                        residenceVM.ManagementName = residenceInfo.ManagementName;
                        residenceVM.SubscriptionStart = residenceInfo.SubscriptionStart;
                        residenceVM.SubscriptionEnd = residenceInfo.SubscriptionEnd;
                        // The view model always receives these two lists, empty when the reply
                        // carries no entries, never null.
                        List<ResFacilityVM> resFacilityVMs = new List<ResFacilityVM>();
                        List<ResBuildingVM> resBuildingVMs = new List<ResBuildingVM>();
                        if (residenceInfo.ResFacility != null)
                        {
                            foreach (ResFacility resFacility in residenceInfo.ResFacility)
                            {
                                ResFacilityVM resFacilityVM = new()
                                {
                                    FacilityId = Guid.Parse(resFacility.FacilityId),
                                    FacilityName = resFacility.FacilityName
                                };
                                resFacilityVMs.Add(resFacilityVM);
                            }
                        }
                        residenceVM.ResFacilityVM = resFacilityVMs;
                        if (residenceInfo.ResBuilding != null)
                        {
                            foreach (ResBuilding resBuilding in residenceInfo.ResBuilding)
                            {
                                ResBuildingVM resBuildingVM = new()
                                {
                                    BuildingId = Guid.Parse(resBuilding.BuildingId),
                                    BuildingName = resBuilding.BuildingName
                                };
                                resBuildingVMs.Add(resBuildingVM);
                            }
                        }
                        residenceVM.ResBuildingVM = resBuildingVMs;
                    }
                    else
                    {
                        // A reply error ends the edit attempt with a redirect to the list page,
                        // where List shows Error.Message under TempData["Invalid"].
                        return RedirectToAction("List", "Residence", new { Msg = "Invalid", Status = residenceInfo.Error.Message });
                    }
                }
                catch (RpcException e)
                {
                    // Mapping used by every action. Three codes go to dedicated Error actions with
                    // Status "Detail (Code)"; for example, Detail "token expired" with code
                    // Unauthenticated gives "token expired (Unauthenticated)".
                    if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    {
                        return RedirectToAction("PermissionDenied", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    }
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    {
                        return RedirectToAction("Unknown", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    }
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    {
                        return RedirectToAction("Unauthenticated", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    }
                    else
                    {
                        // Any other code returns to the list with " Internal Server Error."
                        // appended, e.g. "no such residence (NotFound) Internal Server Error.".
                        return RedirectToAction("List", "Residence", new { Msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                    }
                }
            }
            // Reached for a new entry or after a successful load; failures of the three lookups
            // above never prevent the view. ResidenceId is set on the model only in edit mode.
            return View(residenceVM);
        }

        /// <summary>
        /// Takes the submitted form and either inserts or updates, decided only by whether
        /// ResidenceId equals Guid.Empty. An edit becomes an update only if the form posts back the
        /// id it was loaded with.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Add(ResidenceVM residenceVM)
        {
            ViewBag.RTabExpand = "is-expanded";
            ViewBag.RMenuActiveA = "active";

            if (residenceVM.ResidenceId == Guid.Empty)
            {
                // The insert request also carries VisitorParking, taken from Parkingcount, and
                // Residencecount; the update request below sends neither.
                ResidenceRequest residenceRequest = new()
                {
                    ResidenceName = residenceVM.ResidenceName,
                    ResidenceType = residenceVM.ResidenceType,
                    PhoneNumber = residenceVM.PhoneNumber,
                    OfficeNumber = residenceVM.OfficeNumber,
                    EmailAddress = residenceVM.EmailAddress,
                    Address1 = residenceVM.Address1,
                    Address2 = residenceVM.Address2,
                    City = residenceVM.City,
                    State = residenceVM.State,
                    ZipCode = residenceVM.ZipCode,
                    Country = residenceVM.Country,
                    Description = residenceVM.Description,
                    Status = residenceVM.Status,
                    Price = residenceVM.Price,
                    ManagementId = residenceVM?.Management.ToString(),
                    SubscriptionStart = residenceVM?.SubscriptionStart,
                    SubscriptionEnd = residenceVM?.SubscriptionEnd,
                    VisitorParking = (int)residenceVM?.Parkingcount,
                    Residencecount = (int)residenceVM?.Residencecount
                };

                // Each selected building id becomes a ResBuilding that holds only the id string,
                // with no name.
                if (residenceVM?.Buildings != null)
                {
                    List<ResBuilding> buildings = new List<ResBuilding>();

                    foreach (Guid buildingId in residenceVM.Buildings)
                    {
                        ResBuilding residenceBuilding = new();
                        residenceBuilding.BuildingId = buildingId.ToString();

                        buildings.Add(residenceBuilding);
                    }

                    // The whole list is appended to the repeated field in one call; the request
                    // was just created, so this is the complete selection.
                    residenceRequest.ResBuilding.Add(buildings);
                }
                if (residenceVM?.Facilities != null)
                {
                    List<ResFacility> facilities = new List<ResFacility>();

                    foreach (Guid facilityId in residenceVM.Facilities)
                    {
                        ResFacility residenceFacility = new();
                        residenceFacility.FacilityId = facilityId.ToString();

                        facilities.Add(residenceFacility);
                    }

                    residenceRequest.ResFacility.Add(facilities);
                }

                // Each uploaded file is read fully into memory and embedded in the request, so all
                // documents travel inside this one gRPC message.
                if (residenceVM?.ResidenceDocs != null)
                {
                    foreach (IFormFile docfile in residenceVM.ResidenceDocs)
                    {
                        ResidenceDocModel residenceDoc = new()
                        {
                            FileName = docfile.FileName,
                            FileType = docfile.ContentType
                        };

                        using var stream = new MemoryStream();
                        await docfile.CopyToAsync(stream); // This copies the content of the file
                        // ToArray copies the stream's bytes and ByteString.CopyFrom copies them
                        // again; the MemoryStream is disposed at the end of each loop pass.
                        residenceDoc.File = ByteString.CopyFrom(stream.ToArray());

                        residenceRequest.ResidenceDocs.Add(residenceDoc);
                    }
                }

                try
                {
                    using var channel = httpConnect.Initial();

                    RpcResidence.RpcResidenceClient InsertResidence = new(channel);

                    Metadata headers = new()
                    {
                        { "Authorization", $"Bearer {GetSessionData()}" }
                    };

                    ResidenceResponse reply = await InsertResidence.InsertResidenceAsync(residenceRequest, headers);

                    await channel.ShutdownAsync();

                    string Status;
                    if (reply.IsOk)
                    {
                        Status = reply.Response;

                        // A successful insert returns to a blank Add form with msg "Success",
                        // where the confirmation is shown under TempData["Success"].
                        return RedirectToAction("Add", new { msg = "Success", Status = Status });
                    }
                    else
                    {
                        // Error text format: a code of 5 with message "Name taken" gives "(Error
                        // :5.) Name taken". A failed insert shows it on the list page.
                        Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;

                        return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                    }
                }
                catch (RpcException e)
                {
                    if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    {
                        return RedirectToAction("PermissionDenied", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    }
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    {
                        return RedirectToAction("Unknown", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    }
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    {
                        return RedirectToAction("Unauthenticated", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    }
                    else
                    {
                        // Unlike the GET action, other RPC failures here return to the Add form
                        // rather than the list; this redirect carries no resId, so the form comes
                        // back empty.
                        return RedirectToAction("Add", "Residence", new { Msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                    }
                }
            }
            else
            {
                // Update request: the same fields as the insert plus ResidenceId, without
                // VisitorParking and Residencecount.
                ResidenceRequest request = new()
                {
                    ResidenceId = residenceVM.ResidenceId.ToString(),
                    ResidenceName = residenceVM.ResidenceName,
                    ResidenceType = residenceVM.ResidenceType,
                    PhoneNumber = residenceVM.PhoneNumber,
                    OfficeNumber = residenceVM.OfficeNumber,
                    EmailAddress = residenceVM.EmailAddress,
                    Address1 = residenceVM.Address1,
                    Address2 = residenceVM.Address2,
                    City = residenceVM.City,
                    State = residenceVM.State,
                    ZipCode = residenceVM.ZipCode,
                    Country = residenceVM.Country,
                    Description = residenceVM.Description,
                    Status = residenceVM.Status,
                    Price = residenceVM.Price,
                    ManagementId = residenceVM?.Management.ToString(),
                    SubscriptionStart = residenceVM?.SubscriptionStart,
                    SubscriptionEnd = residenceVM?.SubscriptionEnd
                };

                if (residenceVM?.Buildings != null)
                {
                    List<ResBuilding> buildings = new List<ResBuilding>();

                    foreach (Guid buildingId in residenceVM.Buildings)
                    {
                        ResBuilding residenceBuilding = new();
                        residenceBuilding.BuildingId = buildingId.ToString();

                        buildings.Add(residenceBuilding);
                    }

                    request.ResBuilding.Add(buildings);
                }
                if (residenceVM?.Facilities != null)
                {
                    List<ResFacility> facilities = new List<ResFacility>();

                    foreach (Guid facilityId in residenceVM.Facilities)
                    {
                        ResFacility residenceFacility = new();
                        residenceFacility.FacilityId = facilityId.ToString();

                        facilities.Add(residenceFacility);
                    }

                    request.ResFacility.Add(facilities);
                }

                // Documents attached during an edit are sent the same way as on insert; the
                // request holds only the files uploaded with this post.
                if (residenceVM?.ResidenceDocs != null)
                {
                    foreach (IFormFile docfile in residenceVM.ResidenceDocs)
                    {
                        ResidenceDocModel residenceDoc = new()
                        {
                            FileName = docfile.FileName,
                            FileType = docfile.ContentType
                        };

                        using var stream = new MemoryStream();
                        await docfile.CopyToAsync(stream); // This copies the content of the file
                        residenceDoc.File = ByteString.CopyFrom(stream.ToArray());

                        request.ResidenceDocs.Add(residenceDoc);
                    }
                }

                try
                {
                    using var channel = httpConnect.Initial();

                    RpcResidence.RpcResidenceClient UpdateResidence = new(channel);

                    Metadata headers = new()
                    {
                        { "Authorization", $"Bearer {GetSessionData()}" }
                    };

                    ResidenceResponse reply = await UpdateResidence.UpdateResidenceAsync(request, headers);

                    await channel.ShutdownAsync();

                    string Status;
                    if (reply.IsOk)
                    {
                        Status = reply.Response;

                        // A successful update goes to the list, which shows Response under
                        // TempData["Update"].
                        return RedirectToAction("List", new { msg = "Update", Status = Status });
                    }
                    else
                    {
                        Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;

                        // A failed update redirects to Add without resId, so the message appears
                        // over an empty form rather than the residence being edited.
                        return RedirectToAction("Add", new { msg = "Invalid", Status = Status });
                    }
                }
                catch (RpcException e)
                {
                    if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    {
                        return RedirectToAction("PermissionDenied", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    }
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    {
                        return RedirectToAction("Unknown", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    }
                    else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    {
                        return RedirectToAction("Unauthenticated", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                    }
                    else
                    {
                        return RedirectToAction("Add", "Residence", new { Msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                    }
                }
            }
        }

        /// <summary>
        /// Lists all residences and hands the view the residenceId and role stored in the session
        /// as strings, null when absent, beside the list itself.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status)
        {
            ViewBag.RTabExpand = "is-expanded";
            ViewBag.RMenuActiveL = "active";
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
                using var channel = httpConnect.Initial();

                var residenceId = HttpContext.Session.GetObject("residenceId");
                var role = HttpContext.Session.GetObject("role");

                RpcResidence.RpcResidenceClient allResidence = new(channel);

                Metadata headers = new()
                {
                    { "Authorization", $"Bearer {GetSessionData()}" }
                };

                Empty empty = new();

                ResidencesList residenceList = await allResidence.GetAllResidencesAsync(empty, headers);

                await channel.ShutdownAsync();

                ViewBag.residenceLists = residenceList;

                // These session values are passed through unchanged; this action does no filtering
                // by residence or role.
                ViewBag.ResidenceId = residenceId?.ToString();
                ViewBag.role = role?.ToString();
                return View();
            }
            catch (RpcException e)
            {
                if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    // Here the fallback goes to Error/Unknown, because a redirect to List from
                    // this action would re-enter the same action.
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Sends one stored residence document to the browser, identified by its document id.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetDocumentById(Guid id)
        {
            try
            {
                using var channel = httpConnect.Initial();

                RpcResidence.RpcResidenceClient findResidenceDocById = new(channel);

                ResidenceDocLookUpModel input = new()
                {
                    ResidenceDocId = id.ToString()
                };

                Metadata headers = new()
                    {
                        { "Authorization", $"Bearer {GetSessionData()}" }
                    };

                ResidenceDocModel residenceDoc = await findResidenceDocById.GetResidenceDocByIdAsync(input, headers);

                await channel.ShutdownAsync();

                if (residenceDoc.Error == null)
                {
                    // File with a download name makes ASP.NET Core return the bytes as an
                    // attachment, using the content type and file name stored with the document.
                    return File(residenceDoc.File.ToByteArray(), residenceDoc.FileType, residenceDoc.FileName);
                }
                else
                {
                    // A reply carrying Error is shown as a message on the list page instead of a
                    // download.
                    return RedirectToAction("List", "Residence", new { Msg = "Invalid", Status = residenceDoc?.Error?.Message });
                }
            }
            catch (RpcException e)
            {
                if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    return RedirectToAction("List", "Residence", new { Msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Encodes Code as a QR image and returns it as a PNG data URI that a view can place
        /// directly in an img src. Error-correction level Q lets roughly a quarter of the symbol be
        /// damaged and still read. Each module is drawn 20 pixels square, so the image grows with
        /// the length of Code.
        /// </summary>
        public static string GenerateQRCode(string Code)
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(Code, QRCodeGenerator.ECCLevel.Q);
            QRCode qrCode = new QRCode(qrCodeData);
            // The using blocks dispose the bitmap and the stream once the string is built;
            // returning from inside them still runs that disposal.
            using (Bitmap qrBitmap = qrCode.GetGraphic(20))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    qrBitmap.Save(ms, ImageFormat.Png);
                    byte[] byteImage = ms.ToArray();
                    // Base64 turns every 3 bytes into 4 characters, so a 300-byte PNG becomes 400
                    // characters after the "data:image/png;base64," prefix.
                    return "data:image/png;base64," + Convert.ToBase64String(byteImage);
                }

            }
        }

        /// <summary>
        /// Shows a residence's details together with a QR code of its id.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetQrcodeById(Guid id)
        {
            ViewBag.RTabExpand = "is-expanded";
            ViewBag.RMenuActiveL = "active";
            try
            {
                using var channel = httpConnect.Initial();

                RpcResidence.RpcResidenceClient allResidence = new(channel);

                Metadata headers = new()
                {
                    { "Authorization", $"Bearer {GetSessionData()}" }
                };

                ResidenceLookupModel ResidenceLookupModel = new();
                ResidenceLookupModel.ResidenceId = id.ToString();

                ResidenceRequest residenceInfo = await allResidence.GetResidenceByIdAsync(ResidenceLookupModel, headers);

                await channel.ShutdownAsync();

                // The whole reply, including any Error, goes to the view as residenceInfo, which
                // has to handle both cases.
                ViewBag.residenceInfo = residenceInfo;

                // The QR encodes the id from the request, not the one in the reply.
                // Guid.ToString() gives the 36-character hyphenated form, e.g.
                // "3f2504e0-4f89-11d3-9a0c-0305e82c3301".
                ViewBag.residenceQR = GenerateQRCode(id.ToString());

                return View();
            }
            catch (RpcException e)
            {
                if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    return RedirectToAction("List", "Residence", new { Msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Deletes a residence. ValidateAntiForgeryToken rejects a post that lacks the form's
        /// antiforgery token before this body runs. Every outcome lands on the list page, with msg
        /// "Delete" or "Invalid", except for the three codes routed to the Error controller.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteResidence(Guid resId)
        {
            try
            {
                using var channel = httpConnect.Initial();

                RpcResidence.RpcResidenceClient DeleteById = new(channel);

                ResidenceLookupModel input = new()
                {
                    ResidenceId = resId.ToString()
                };

                Metadata headers = new()
                {
                    { "Authorization", $"Bearer {GetSessionData()}" }
                };

                ResidenceResponse reply = await DeleteById.DeleteResidenceAsync(input, headers);

                await channel.ShutdownAsync();

                string? Status;
                if (reply.IsOk)
                {
                    Status = reply.Response;

                    // Status is the service's Response text, which List shows under
                    // TempData["Delete"].
                    return RedirectToAction("List", new { msg = "Delete", Status = Status });
                }
                else
                {
                    Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;

                    return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                }
            }
            catch (RpcException e)
            {
                if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    return RedirectToAction("List", "Residence", new { Msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }

        /// <summary>
        /// Lists parking for a residence without taking a residence id from the request; the id
        /// comes from the session instead.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> ParkingList(string msg, string Status)
        {
            ViewBag.RTabExpand = "is-expanded";
            ViewBag.VMenuActivePL = "active";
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

            // Read outside the try, before any channel is opened.
            var residenceId = HttpContext.Session.GetObject("residenceId");

            try
            {
                using var channel = httpConnect.Initial();

                RpcResidence.RpcResidenceClient findParkingList = new(channel);

                // With no residenceId in the session, the service is asked with an empty
                // ResidenceId.
                ResidenceLookupModel input = new()
                {
                    ResidenceId = residenceId?.ToString() ?? ""
                };

                Metadata headers = new()
                    {
                        { "Authorization", $"Bearer {GetSessionData()}" }
                    };

                ResidencesParkingList parkingList = await findParkingList.GetResidenceAllParkingListByIdAsync(input, headers);

                await channel.ShutdownAsync();

                // The ResidencesParkingList reply goes to the view as it is, with no filtering or
                // mapping here.
                ViewBag.UnitParkingList = parkingList;
                return View();
            }
            catch (RpcException e)
            {
                if (e.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                {
                    return RedirectToAction("PermissionDenied", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                {
                    return RedirectToAction("Unknown", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else if (e.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                {
                    return RedirectToAction("Unauthenticated", "Error", new { Msg = "Error", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ")" });
                }
                else
                {
                    // Other failures redirect to the Visitor controller's List action rather than
                    // to a residence page.
                    return RedirectToAction("List", "Visitor", new { Msg = "Invalid", Status = e.Status.Detail + " (" + e.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }
        }
    }
}
