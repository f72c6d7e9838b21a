/*
 * Runs the checkpoint screens of the web front end by turning each browser request into one or
 * more calls to a gRPC checkpoint service. Every action opens a fresh channel from HttpConnect,
 * adds the session access token as a bearer Authorization header through GetSessionData, awaits
 * the call and shuts the channel down. It then fills a view model or ViewBag, or redirects with a
 * msg/Status pair. The redirect target's GET action turns that pair back into a TempData banner,
 * so Add, List and CheckList form a loop: a write redirects to a listing or form, which shows the
 * outcome. An RpcException is mapped by status code to the Error controller or to a listing with
 * an "Invalid" message.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using QRCoder;
using SOLRITRA.Utility.Models;
using SOLRITRA.Web.Utility;
using System.Drawing;
using static Google.Protobuf.WellKnownTypes.Empty;

namespace SOLRITRA.Web.Controllers
{
    /// <summary>
    /// MVC controller for creating, editing, listing and deleting checkpoints, filtering checkpoint
    /// visits, rendering a checkpoint QR code and downloading visit proof images; only RpcException
    /// is caught in the actions, so any other exception leaves the action unhandled here.
    /// </summary>
    public class CheckpointController : Controller
    {
        /// <summary>
        /// Channel factory shared by all actions of this controller instance; every call to
        /// Initial() yields a new GrpcChannel that the caller disposes through its using block.
        /// </summary>
        private SOLRITRA.Web.Utility.HttpConnect httpConnect = new SOLRITRA.Web.Utility.HttpConnect();

        /// <summary>
        /// Returns the session's access token for the Authorization header, or aborts the action by
        /// throwing instead of returning null.
        /// </summary>
        private object GetSessionData()
        {
            var accessToken = HttpContext.Session.GetObject("accesstoken");
            // Copies the refresh token into ViewBag as a side effect on every call, even when the
            // access token is missing and the method throws.
            ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");
            if (accessToken != null)
            {
                return accessToken;
            }
            // RedirectException is not an RpcException, so the actions' catch blocks never
            // intercept it; it carries the redirect to Authentication/SignIn out of the action
            // unchanged.
            throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
        }

        /// <summary>
        /// Shows the create/edit form; an empty cId (the default when the query string has none)
        /// gives a blank form, while a real id loads that checkpoint for editing.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status,Guid cId)
        {

            CheckpointVM CheckpointVM = new CheckpointVM();

            ViewBag.CVTabExpand = "is-expanded";
            ViewBag.CVMenuActiveA = "active";


            // Maps a status message carried by a redirect onto the TempData key of the same name
            // so the view can show a banner; a null or unrecognised msg matches no case and leaves
            // TempData untouched.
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


            // Only an existing checkpoint is fetched; for a new one the view receives the freshly
            // constructed CheckpointVM.
            if (cId != Guid.Empty)
            {
                try
                {
                    // The using block disposes the channel even when the call throws and control
                    // jumps to the catch block.
                    using (GrpcChannel channel = httpConnect.Initial())
                    {
                        RpcCheckpoint.RpcCheckpointClient client = new RpcCheckpoint.RpcCheckpointClient(channel);



                        CheckpointLookupModel input = new CheckpointLookupModel();
                        input.CheckpointId = cId.ToString();

                        Metadata headers = new();
                        // GetSessionData is called only after the channel is created, so a missing
                        // token throws out of the using block, which still disposes the channel.
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");

                        //call api
                        CheckpointRequest reply = await client.GetCheckpointByIdAsync(input, headers);
                        // The reply has already been fully received, so the channel can be shut
                        // down before the reply is inspected.
                        await channel.ShutdownAsync();
                        // The service reports lookup failures in the reply's Error field rather
                        // than as an RpcException; only a reply without Error is copied into the
                        // form model.
                        if (reply.Error == null)
                        {
                            CheckpointVM.CheckpointId = Guid.Parse(reply.CheckpointId);
                            CheckpointVM.Title = reply.Title;
                            CheckpointVM.Description = reply.Description;
                            CheckpointVM.Status = reply.Status;
                        }
                        else
                        {
                            // A failed lookup sends the user to the list page, whose GET action
                            // puts reply.Error.Message into TempData["Invalid"].
                            return RedirectToAction("List", "Checkpoint", new { msg = "Invalid", Status = reply.Error.Message });
                        }
                    }
                }
                catch (RpcException ex)
                {
                    // The status codes are checked in order: PermissionDenied, Unknown and
                    // Unauthenticated each go to their own Error action, and every other code
                    // falls through to the list redirect below.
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
                    // Status is built as Detail, the code in parentheses, then a fixed suffix; for
                    // example Detail "deadline" with code DeadlineExceeded gives "deadline
                    // (DeadlineExceeded) Internal Server Error.".
                    return RedirectToAction("List", "Checkpoint", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
                }
            }

            return View(CheckpointVM);
        }


        /// <summary>
        /// Handles the posted form; CheckpointId decides the branch, so Guid.Empty means insert and
        /// any other id means update.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Add(CheckpointVM CheckpointVM)
        {
            ViewBag.CVTabExpand = "is-expanded";
            ViewBag.CVMenuActiveA = "active";
            // Residence id comes from the session, not from the form, and is sent as an empty
            // string when the session has none.
            var residenceId = HttpContext.Session.GetObject("residenceId");
            if (CheckpointVM.CheckpointId == Guid.Empty)
            {
                // Insert request; the count from NumberOfCheckpoint is sent as text in
                // CheckpointCont, so 3 becomes "3". No File is attached on this path.
                CheckpointRequest InsertCheckpoint = new CheckpointRequest()
                {
                    Title = CheckpointVM.Title,
                    Description = CheckpointVM.Description,
                    CheckpointCont = CheckpointVM.NumberOfCheckpoint.ToString(),
                    Status = CheckpointVM.Status,
                    ResidenceId = residenceId?.ToString() ?? ""
                };


                try
                {
                    using (GrpcChannel channel = httpConnect.Initial())
                    {
                        RpcCheckpoint.RpcCheckpointClient client = new RpcCheckpoint.RpcCheckpointClient(channel);
                        Metadata headers = new();
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");

                        CheckpointResponse reply = await client.InsertCheckpointAsync(InsertCheckpoint, headers);
                        await channel.ShutdownAsync();
                        if (reply.IsOk)
                        {
                            string Status = reply.Response;

                            // After a successful insert the user returns to an empty Add form,
                            // with the service's Response text shown as the Success banner.
                            return RedirectToAction("Add", new { msg = "Success", Status });
                        }
                        else
                        {
                            // Error text takes the form "(Error :" + code + ".) " + message; for
                            // example a code that prints as 7 and message "duplicate" give "(Error
                            // :7.) duplicate".
                            string Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;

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
                    // Any other gRPC failure of the insert redirects to the Add action of
                    // ServiceProvider with an "Invalid" message.
                    return RedirectToAction("Add", "ServiceProvider", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
                }
            }
            else
            {

                // Update request carries only the id, title, description and status; it sends no
                // ResidenceId or count.
                CheckpointRequest checkpoint = new CheckpointRequest()
                {
                    CheckpointId = CheckpointVM.CheckpointId.ToString(),
                    Title = CheckpointVM.Title,
                    Description = CheckpointVM.Description,
                    Status = CheckpointVM.Status,
                };
                // An uploaded file is optional; when present its whole content is buffered in
                // memory and attached as protobuf bytes.
                if (CheckpointVM.File != null)
                {
                    MemoryStream memoryStream = new MemoryStream();
                    await CheckpointVM.File.CopyToAsync(memoryStream);
                    // ToArray copies the buffered content, so the bytes sent are independent of
                    // the stream.
                    checkpoint.File = Google.Protobuf.ByteString.CopyFrom(memoryStream.ToArray());
                }

                try
                {
                    using (GrpcChannel channel = httpConnect.Initial())
                    {
                        RpcCheckpoint.RpcCheckpointClient client = new RpcCheckpoint.RpcCheckpointClient(channel);
                        Metadata headers = new();
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");

                        CheckpointResponse reply = await client.UpdateCheckpointAsync(checkpoint, headers);
                        await channel.ShutdownAsync();
                        if (reply.IsOk)
                        {
                            string Status = reply.Response;

                            // A successful update goes to the list page with an "Update" banner,
                            // not back to the form as after an insert.
                            return RedirectToAction("List", new { msg = "Update", Status });
                        }
                        else
                        {
                            string Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;

                            // A failed update redirects to Add without cId, so the form that opens
                            // is blank and carries the "Invalid" banner.
                            return RedirectToAction("Add", new { msg = "Invalid", Status = Status });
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
                    return RedirectToAction("Add", "ServiceProvider", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
                }
            }
        }


        /// <summary>
        /// Lists every checkpoint of the session's residence; write actions redirect here with
        /// msg/Status to report their outcome.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status)
        {

            ViewBag.CVTabExpand = "is-expanded";
            ViewBag.CVMenuActiveL = "active";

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

            // Missing residence id is sent as an empty string; how the service treats that is
            // decided server-side.
            var residenceId = HttpContext.Session.GetObject("residenceId");

            try
            {
                using (GrpcChannel channel = httpConnect.Initial())
                {
                    RpcCheckpoint.RpcCheckpointClient allCheckpoints = new RpcCheckpoint.RpcCheckpointClient(channel);
                    ResCheckpointLookupModel input = new() { ResidenceId = residenceId?.ToString() ?? "" };
                    Metadata headers = new();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");

                    CheckpointsList checkpointList = await allCheckpoints.GetAllCheckpointsAsync(input, headers);
                    await channel.ShutdownAsync();
                    // The raw CheckpointsList reply goes to the view through ViewBag; no view
                    // model is passed to View().
                    ViewBag.CheckpointLists = checkpointList;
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
                // Other gRPC failures redirect to the List action of ServiceProvider.
                return RedirectToAction("List", "ServiceProvider", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
            }
           

            return View();
        }


        /// <summary>
        /// Visit report page: always loads the checkpoint and user lists for the filter dropdowns,
        /// and queries visits only when byFilter is true.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> CheckList(string msg, string Status, DateTime FromDate, DateTime ToDate, Guid GuardUserId, Guid CheckpointId, bool byFilter)
        {

            ViewBag.CVvTabExpand = "is-expanded";
            ViewBag.CVvMenuActiveL = "active";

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

            // Echoes the filter inputs back through the view model so the form keeps what was last
            // searched.
            CheckpointVM checkpointVM = new CheckpointVM();
            var residenceId = HttpContext.Session.GetObject("residenceId");
            try
            {
                using (GrpcChannel channel = httpConnect.Initial())
                {
                    RpcCheckpoint.RpcCheckpointClient allCheckpoints = new RpcCheckpoint.RpcCheckpointClient(channel);
                    ResCheckpointLookupModel input = new() { ResidenceId = residenceId?.ToString() ?? "" };
                    Metadata headers = new();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");

                    // First of two calls, each on its own channel; checkpoints are loaded before
                    // users.
                    CheckpointsList checkpointList = await allCheckpoints.GetAllCheckpointsAsync(input, headers);
                    await channel.ShutdownAsync();
                    ViewBag.Checkpoints = checkpointList;
                }

                // Second channel for the user service; if the first call threw, this one is never
                // made.
                using (GrpcChannel channel = httpConnect.Initial())
                {
                    RpcUser.RpcUserClient allUsers = new RpcUser.RpcUserClient(channel);
                    Metadata headers = new();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");

                    // GetAllUsers takes the protobuf Empty message, so no residence filter is sent
                    // for users.
                    Empty empty = new Empty();
                    UsersList usersList = await allUsers.GetAllUsersAsync(empty, headers);
                    await channel.ShutdownAsync();
                    ViewBag.usersList = usersList;

                }
                checkpointVM.FromDate = FromDate;
                checkpointVM.ToDate = ToDate;
                // An unbound DateTime parameter arrives as default(DateTime), whose year is 1; in
                // that case the form shows the current time instead, for example a request without
                // FromDate displays today's date and time.
                if (FromDate.Year == 1)
                {
                    checkpointVM.FromDate = DateTime.Now;
                }
                if (ToDate.Year == 1)
                {
                    checkpointVM.ToDate = DateTime.Now;


                }
                checkpointVM.GuardUserId = GuardUserId;
                checkpointVM.CheckpointId = CheckpointId;

                // Without byFilter the page shows only the filter form, and CheckpointLists is set
                // to null explicitly.
                if (byFilter)
                {
                    using (GrpcChannel channel = httpConnect.Initial())
                    {
                        RpcCheckpoint.RpcCheckpointClient allCheckpoints = new RpcCheckpoint.RpcCheckpointClient(channel);
                        // The braces after this statement form an ordinary block of assignments,
                        // not an object initializer; the semicolon after them is an empty
                        // statement.
                        CheckpointVisitRequest input = new CheckpointVisitRequest();
                        {
                            input.ResidenceId = residenceId?.ToString();

                            input.UserId = GuardUserId.ToString();
                            input.CheckpointId = CheckpointId.ToString();
                            // The dates are sent as DateTime.ToString() text in the current
                            // culture's format, taken from the raw parameters rather than the
                            // display values set above; the from and to bounds travel in the
                            // DateCreated and DateModified fields.
                            input.DateCreated = FromDate.ToString();
                            input.DateModified = ToDate.ToString();

                        };
                        Metadata headers = new();
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");
                        VisiteCheckpointsList checkpointList = await allCheckpoints.GetAllVisiteFilterCheckpointsAsync(input, headers);
                        await channel.ShutdownAsync();
                        ViewBag.CheckpointLists = checkpointList;
                    }
                }
                else
                {
                    // Null here lets the view tell "no search yet" apart from a search that
                    // returned nothing.
                    ViewBag.CheckpointLists = null;
                }
                return View(checkpointVM);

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
                return RedirectToAction("List", "ServiceProvider", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
            }



        }


        /// <summary>
        /// Encodes a string as a QR code and returns a PNG data URI that can be placed directly in
        /// an img src attribute.
        /// </summary>
        public static string GenerateQRCode(string Code)
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // ECC level Q is the third of the four QR error-correction levels, so larger symbols
            // are traded for tolerance to damage.
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(Code, QRCodeGenerator.ECCLevel.Q);
            QRCode qrCode = new QRCode(qrCodeData);
            // GetGraphic(20) draws each QR module as 20 by 20 pixels, so a 25-module symbol
            // becomes a 500-pixel square, before any quiet zone QRCoder adds.
            using (Bitmap qrCodeImage = qrCode.GetGraphic(20))
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    qrCodeImage.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    byte[] imageBytes = stream.ToArray();
                    // Base64 turns every 3 PNG bytes into 4 characters, so a 3000-byte image
                    // yields a 4000-character payload after the prefix.
                    string base64String = "data:image/png;base64," + Convert.ToBase64String(imageBytes);
                    return base64String;
                }
            }
        }

        /// <summary>
        /// Shows a checkpoint's details next to a QR code of its id.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetQrcodeById(Guid id)
        {

            ViewBag.RTabExpand = "is-expanded";
            ViewBag.RMenuActiveL = "active";
            try
            {

                using (GrpcChannel channel = httpConnect.Initial())
                {
                   
                    RpcCheckpoint.RpcCheckpointClient findCheckpointById = new RpcCheckpoint.RpcCheckpointClient(channel);
                    Metadata headers = new();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    CheckpointLookupModel input = new CheckpointLookupModel();
                    input.CheckpointId = id.ToString();
                    // The reply is stored whatever its Error field holds; this action does not
                    // check it.
                    CheckpointRequest checkpoint = await findCheckpointById.GetCheckpointByIdAsync(input, headers);
                    await channel.ShutdownAsync();
                    ViewBag.residenceInfo = checkpoint;

                    // The QR encodes the requested id text itself, not any field of the reply.
                    ViewBag.residenceQR = GenerateQRCode(id.ToString());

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
                // Other gRPC failures redirect to the List action of Residence.
                return RedirectToAction("List", "Residence", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
            }




            return View();
        }

        /// <summary>
        /// Deletes a checkpoint; it accepts only a POST that carries a valid antiforgery token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteCheckpoint(Guid cId)
        {
            try
            {
                using (GrpcChannel channel = httpConnect.Initial())
                {

                    RpcCheckpoint.RpcCheckpointClient DeleteById = new RpcCheckpoint.RpcCheckpointClient(channel);


                    CheckpointLookupModel input = new CheckpointLookupModel();
                    input.CheckpointId = cId.ToString();

                    Metadata headers = new();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");

                    // The service reports the outcome in IsOk and Error; only transport-level or
                    // status failures arrive as RpcException.
                    CheckpointResponse reply = await DeleteById.DeleteCheckpointAsync(input, headers);


                    await channel.ShutdownAsync();
                    if (reply.IsOk)
                    {
                        string Status = reply.Response;

                        // Both outcomes end on the list page, with a "Delete" banner on success
                        // and an "Invalid" one on failure.
                        return RedirectToAction("List", new { msg = "Delete", Status });


                    }
                    else
                    {
                        string Status = "(Error :" + reply.Error.Code.ToString() + ".) " + reply.Error.Message;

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
                return RedirectToAction("List", "ServiceProvider", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
            }

        }

        /// <summary>
        /// Streams the proof image stored on a checkpoint visit as a file download.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetDocumentById(Guid id)
        {
            try
            {
                using (GrpcChannel channel = httpConnect.Initial())
                {
                    RpcCheckpoint.RpcCheckpointClient findVisitById = new RpcCheckpoint.RpcCheckpointClient(channel);



                    // The id is sent in a CheckpointRequest's CheckpointId field, and the service
                    // resolves it as a visit.
                    CheckpointRequest input = new CheckpointRequest
                    {
                        CheckpointId = id.ToString()
                    };

                    Metadata headers = new();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");
                    CheckpointVisitRequest visit = await findVisitById.GetVisiteCheckpointByIdAsync(input, headers);
                    await channel.ShutdownAsync();
                    // As with the other lookups, failure is signalled by a non-null Error in the
                    // reply.
                    if (visit.Error == null)
                    {
                        {
                            // A protobuf bytes field that was never set reads as empty, so a visit
                            // without proof yields a zero-length file rather than an exception.
                            byte[] bytes = visit.Proof.ToByteArray();
                            // Sent as image/jpeg with the download name "Proof", with no file
                            // extension added.
                            return File(bytes, "image/jpeg", "Proof");
                        }
                    }
                    else
                    {
                        // Returns to the visit report with an "Invalid" banner; because no filter
                        // values are passed, that page opens without running a search.
                        return RedirectToAction("CheckList", new { msg = "Invalid", Status = visit?.Error?.Message });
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
                // Other gRPC failures redirect to the List action of Residence.
                return RedirectToAction("List", "Residence", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" + " Internal Server Error." });
            }
           
        }


    }
}
