/*
 * Serves the user administration pages: each action opens a gRPC channel through HttpConnect,
 * sends the session access token as a Bearer header, calls the user or residence service, shuts
 * the channel down and then renders a view or redirects. Outcomes travel between actions as msg
 * and Status route values, which the GET Add and List actions turn into TempData toast entries.
 * GET Add shows an empty form or, given a user id, one pre-filled for editing. POST Add creates or
 * updates depending on whether UserId is empty. gRPC failures are mapped by status code to Error
 * controller pages or back to a form with an Invalid message.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Authorization;

using Microsoft.AspNetCore.Mvc;
using QRCoder;

using SOLRITRA.Utility.Models;
using SOLRITRA.Web.Utility;

namespace SOLRITRA.Web.Controllers
{
    public class UserController : Controller
    {
        /// <summary>
        /// One HttpConnect per controller instance. Every action calls Initial on it to get the
        /// channel for its calls and shuts that channel down itself.
        /// </summary>
        HttpConnect httpConnect = new HttpConnect();
        /// <summary>
        /// Returns the access token stored in session, which every action uses as the Bearer value,
        /// and copies the refresh token into ViewBag.Refreshtoken on the way. When no token is
        /// stored it throws RedirectException wrapping a redirect to Authentication/SignIn. This is
        /// not an RpcException, so the actions' catch blocks let it propagate.
        /// </summary>
        private Object GetSessionData()
        {
            var getToken = HttpContext.Session.GetObject("accesstoken");
            ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken");

            if (getToken != null)
                return getToken;
            else
                throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
        }

        #region CREATE & UPDATE Action Method. Load Add & Edit Page
        //--------- CREATE & UPDATE Action Method. Load Add & Edit Page ---------------------//
        [HttpGet]
        public async Task<IActionResult> Add(string msg, string Status, Guid uId)
        {
            // Starts empty. It stays empty for the create form when uId is Guid.Empty, which is
            // also what a missing uId binds to.
            UserVM userVM = new UserVM();

            //For Dynamic View Left menu style  
            var Role = HttpContext.Session.GetObject("role");

            // Role and ResidenceId are read by the view for the left menu. The ?. gives null
            // rather than an exception when no role is stored.
            ViewBag.Role = Role?.ToString();
            ViewBag.ResidenceId = HttpContext.Session.GetObject("residenceId");

            // These two flags expand the User menu section and highlight its Add entry. List sets
            // UMenuActiveL instead.
            ViewBag.UTabExpand = "is-expanded";
            ViewBag.UMenuActiveA = "active";

            #region  For Toast message after create/change
            // Only the four known msg values are copied into TempData under the same key, with
            // Status as the text. Any other value is ignored. TempData keeps the entry until it is
            // read, so the view shows it once.
            if(msg != null)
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
            #endregion

            //Get Residence Dropdownlist
            try
            {
                // The using declaration disposes the channel at the end of the try block; the
                // inner braces are only a nested block. Shutting down before the reply is stored
                // is fine because the awaited reply has already been received in full.
                using var channelResidence = httpConnect.Initial();
                {
                    var residenceClient = new RpcResidence.RpcResidenceClient(channelResidence);
                    //Adding header value for token
                    var headers = new Metadata();
                    // GetSessionData runs here, so a missing token throws out of the action before
                    // any call is made, and the using declaration still disposes the channel.
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");

                    Empty empty = new();
                    var residenceList = await residenceClient.GetAllResidencesAsync(empty, headers);

                    await channelResidence.ShutdownAsync();

                    // The view builds the residence dropdown from this reply.
                    ViewBag.residenceList = residenceList;

                }

            }
            catch (RpcException ex)
            {
                // A failed residence lookup does not stop the page. Only the status code is kept,
                // and the form still renders.
                ViewBag.userLists = ex.Status.StatusCode;
            }

            //BINDING DATA WHEN EDIT
            //For Edit button to be pre-select and pre-fill value
            if (uId != Guid.Empty)
            {
                try
                {
                    using var channel = httpConnect.Initial();
                    {
                        var client = new RpcUser.RpcUserClient(channel);

                        // The service takes the id as a string, so the Guid is sent in its
                        // standard hyphenated form.
                        UserLookupModel input = new UserLookupModel { UserId = uId.ToString() };

                        //Adding header value for token
                        var headers = new Metadata();
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");

                        var getuser = await client.GetUserByIdAsync(input, headers);

                        await channel.ShutdownAsync();

                        //Check for success or not after get
                        if (getuser.Error == null)
                        {
                            //Entity comes back as uId
                            userVM.UserId = Guid.Parse(getuser.UserId);
                            userVM.FirstName = getuser.FirstName;
                            userVM.LastName = getuser.LastName;
                            userVM.Email = getuser.Email;
                            userVM.NRIC = getuser.NRIC;
                            userVM.Passport = getuser.Passport;
                            userVM.PhoneNumber = getuser.PhoneNumber;
                            userVM.Status = getuser.Status;
                            userVM.DOB = getuser.DOB;
                            userVM.Gender = getuser.Gender;
                            userVM.Nationality = getuser.Nationality;
                            userVM.Occupation = getuser.Occupation;
                            userVM.BankName = getuser.BankName;
                            userVM.AccountNumber = getuser.AccountNumber;
                            userVM.AccountHolderName = getuser.AccountHolderName;
                            userVM.ParkingLotNo = getuser.ParkingLotNo;
                            userVM.Terms = getuser.Terms;
                            // Only UserId and ResidenceId are parsed. Guid.Parse throws
                            // FormatException if the service returns text that is not a GUID, and
                            // the RpcException handler below does not catch that.
                            userVM.ResidenceId = Guid.Parse(getuser.ResidenceId);
                            userVM.ResidenceName = getuser.ResidenceName;

                            // Roles are converted from the service's AccountRoleModel items to
                            // AccountRole. When Role is null, this method leaves the view model's
                            // Role unassigned.
                            var roles = new List<AccountRole>();
                            if (getuser.Role != null)
                            {
                                foreach (AccountRoleModel role in getuser.Role)
                                {
                                    roles.Add(role);
                                }
                                userVM.Role = roles;
                            }
                        }
                        else
                        {
                            // A service-side error ends the edit attempt and sends the user to the
                            // list with the error text as an Invalid toast.
                            return RedirectToAction("List", "User", new { msg = "Invalid", Status = getuser.Error.Message });
                        }
                    }
                }
                catch (RpcException ex)
                {
                    // Three status codes go to dedicated Error controller pages with detail and
                    // code as Status. Any other code returns to the list. For example, detail
                    // "timeout" with DeadlineExceeded becomes "timeout (DeadlineExceeded) Internal
                    // Server Error."
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                        return RedirectToAction("PermissionDenied", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                        return RedirectToAction("Unknown", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                        return RedirectToAction("Unauthenticated", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                    else
                        return RedirectToAction("List", "User", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }
            }

            // Renders the form with either the empty or the pre-filled model.
            return View(userVM);
        }

        // POST: UserController/Add
        [HttpPost]
        //Convert Submitted Form Data to userVm ActionResult
        public async Task<IActionResult> Add(UserVM userVM)
        {
            //For Dynamic View Left menu style   
            ViewBag.UTabExpand = "is-expanded";
            ViewBag.UMenuActiveA = "active";

            #region CREATE
            //CREATE
            if (userVM.UserId == Guid.Empty)
            {
                // The local address and host name come from GetIpAddress and are recorded as where
                // the registration came from. The update branch records the same pair in its
                // Modified fields.
                var ip = GetIpAddress.GetLocalIPAddress();
                var hostname = GetIpAddress.GetHostName();

                // get session for register CreatedBy
                var createBy = HttpContext.Session.GetObject("id");

                // Maps the form into the gRPC request. Status is not sent on create, and CreatedBy
                // falls back to an empty string when the session holds no id.
                UserRequest createUser = new UserRequest()
                {
                    FirstName = userVM.FirstName,
                    LastName = userVM.LastName,
                    DOB = userVM.DOB,
                    Email = userVM.Email,
                    Occupation = userVM.Occupation,
                    Nationality = userVM.Nationality,
                    Gender = userVM.Gender,
                    NRIC = userVM.NRIC,
                    Passport = userVM.Passport,
                    PhoneNumber = userVM.PhoneNumber,
                    CreatedBy = createBy?.ToString() ?? "",
                    BankName = userVM.BankName,
                    AccountHolderName = userVM.AccountHolderName,
                    AccountNumber = userVM.AccountNumber,
                    RegisteredIP = ip,
                    RegisteredHostName = hostname,
                    Terms = userVM.Terms,
                    ResidenceId = userVM.ResidenceId.ToString(),
                    ParkingLotNo = userVM.ParkingLotNo
                };

                // Role is a repeated field on the request, so items are added to its existing
                // collection rather than assigned. A null Role sends no roles.
                if (userVM.Role != null)
                {
                    foreach (AccountRole accrole in userVM.Role)
                    {
                        createUser.Role.Add(accrole);
                    }
                }


                // ProfilePicture
                if (userVM.ProfilePicture != null)
                {
                    // The whole upload is buffered in memory and then copied into an immutable
                    // ByteString. Without an upload, the request carries no picture.
                    using (var stream = new MemoryStream())
                    {
                        await userVM.ProfilePicture.CopyToAsync(stream);
                        createUser.ProfilePicture = Google.Protobuf.ByteString.CopyFrom(stream.ToArray());
                    }
                }

                try
                {
                    using var channel = httpConnect.Initial();
                    {
                        //Grpc Service
                        var client = new RpcUser.RpcUserClient(channel);

                        //Adding header value for token
                        var headers = new Metadata();
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");

                        //Insert User
                        var reply = await client.InsertUserAsync(createUser, headers);

                        //Shut the channel down
                        await channel.ShutdownAsync();
                        //Check for success or not after insert
                        if (reply.IsOk)
                        {
                            var Status = reply.Response;

                            // On success the browser goes back to the empty Add form, whose GET
                            // action shows reply.Response as a Success toast.
                            return RedirectToAction("Add", new { msg = "Success", Status = Status });
                        }
                        else
                        {
                            // The failure text joins code and message. For example, code 409 with
                            // message "Email exists" gives "(Error :409.) Email exists", shown on
                            // the list as an Invalid toast.
                            var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;

                            return RedirectToAction("List", new { msg = "Invalid", Status = Status });
                        }
                    }
                }
                catch (RpcException ex)
                {
                    // Same status-code mapping as GET Add, except that other codes return to the
                    // Add form instead of the list.
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                        return RedirectToAction("PermissionDenied", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                        return RedirectToAction("Unknown", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                        return RedirectToAction("Unauthenticated", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                    else
                        return RedirectToAction("Add", "User", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
                }

            }
            #endregion
            #region UPDATE
            else //UPDATE
            {
                var ip = GetIpAddress.GetLocalIPAddress();
                var hostname = GetIpAddress.GetHostName();

                // get session for register ModifiedBy
                var modifiedby = HttpContext.Session.GetObject("id");

                // Unlike create, the update request carries UserId and Status and fills the
                // Modified audit fields instead of CreatedBy and the Registered ones.
                UserRequest editUser = new()
                {
                    //Set Id for user edit
                    UserId = userVM.UserId.ToString(),
                    FirstName = userVM.FirstName,
                    LastName = userVM.LastName,
                    DOB = userVM.DOB,
                    Email = userVM.Email,
                    Occupation = userVM.Occupation,
                    Nationality = userVM.Nationality,
                    Gender = userVM.Gender,
                    Status = userVM.Status,
                    NRIC = userVM.NRIC,
                    Passport = userVM.Passport,
                    PhoneNumber = userVM.PhoneNumber,
                    ModifiedBy = modifiedby?.ToString() ?? "",
                    BankName = userVM.BankName,
                    AccountHolderName = userVM.AccountHolderName,
                    AccountNumber = userVM.AccountNumber,
                    ModifiedIP = ip,
                    ModifiedHostName = hostname,
                    Terms = userVM.Terms,
                    ResidenceId = userVM.ResidenceId.ToString(),
                    ParkingLotNo = userVM.ParkingLotNo
                };

                // Roles are rebuilt from the submitted form, so the request lists exactly the
                // roles that were posted back.
                if (userVM.Role != null)
                {
                    foreach (AccountRole accrole in userVM.Role)
                    {
                        editUser.Role.Add(accrole);
                    }
                }

                // ProfilePicture
                if (userVM.ProfilePicture != null)
                {
                    // As on create, an edit without a new upload sends no picture bytes.
                    using (var stream = new MemoryStream())
                    {
                        await userVM.ProfilePicture.CopyToAsync(stream);
                        editUser.ProfilePicture = Google.Protobuf.ByteString.CopyFrom(stream.ToArray());
                    }
                }

                try
                {
                    using var channel = httpConnect.Initial();
                    {
                        var client = new RpcUser.RpcUserClient(channel);

                        //Adding header value for token
                        var headers = new Metadata();
                        headers.Add("Authorization", $"Bearer {GetSessionData()}");

                        //Update User
                        var reply = await client.UpdateUserAsync(editUser, headers);

                        //Shut the channel down
                        await channel.ShutdownAsync();

                        //Check for success or not after update
                        if (reply.IsOk)
                        {
                            var Status = reply.Response;

                            // A successful update returns to the list with an Update toast.
                            return RedirectToAction("List", new { msg = "Update", Status = Status });
                        }
                        else
                        {
                            var Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;

                            // The redirect carries no uId, so the Add page opens in create mode
                            // with the error toast rather than reloading the user being edited.
                            return RedirectToAction("Add", new { msg = "Invalid", Status = Status });
                        }
                    }
                }
                catch (RpcException ex)
                {
                    if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                        return RedirectToAction("PermissionDenied", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                        return RedirectToAction("Unknown", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                    else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                        return RedirectToAction("Unauthenticated", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                    else
                        return RedirectToAction("Add", "User", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });

                }

            }
            #endregion

        }
        #endregion

        #region R  of CRUD
        //List Action Method. Load User List View
        [HttpGet]
        public async Task<IActionResult> List(string msg, string Status)
        {
            //For Dynamic View Left menu style   
            ViewBag.UTabExpand = "is-expanded";
            // Highlights the List entry of the User menu.
            ViewBag.UMenuActiveL = "active";


            #region  For Message after create/change
            // Same msg-to-TempData mapping as GET Add, so redirects from Add and DeleteUser show
            // their toast here.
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
            #endregion

            try
            {
                using var channel = httpConnect.Initial();
                {
                    //Grpc Service, get the session value
                    var ResidenceId = HttpContext.Session.GetObject("residenceId");
                    var role = HttpContext.Session.GetObject("role");

                    var client = new RpcUser.RpcUserClient(channel);

                    //Adding header value for token
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");

                    //Get all users list
                    Empty empty = new();
                    // The full user list is requested with an empty message. View is returned
                    // without a model, so the view reads the list from ViewBag.userLists.
                    var userList = await client.GetAllUsersAsync(empty, headers);

                    await channel.ShutdownAsync();

                    ViewBag.userLists = userList;
                    ViewBag.ResidenceId = ResidenceId?.ToString();
                    ViewBag.role = role?.ToString();
                    return View();
                }
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                else
                    return RedirectToAction("Unknown", "Error", new { msg = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });

            }
        }
        #endregion
        #region DELETE
        /// <summary>
        /// Accepts only POSTs carrying a valid anti-forgery token, so a plain link or cross-site
        /// form without the token cannot delete a user.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteUser(Guid id)
        {
            try
            {
                using var channel = httpConnect.Initial();
                {
                    var DeleteById = new RpcUser.RpcUserClient(channel);

                    // The id is sent as a string. A form value that does not parse binds to
                    // Guid.Empty and is still sent.
                    UserLookupModel input = new UserLookupModel { UserId = id.ToString() };

                    //Adding header value for token
                    var headers = new Metadata();
                    headers.Add("Authorization", $"Bearer {GetSessionData()}");

                    var reply = await DeleteById.DeleteUserAsync(input, headers);

                    await channel.ShutdownAsync();

                    // Both outcomes redirect to the list: a Delete toast with the service response
                    // on success, or an Invalid toast built from the code and message otherwise.
                    var Status = "";
                    if (reply.IsOk)
                    {
                        Status = reply.Response;

                        return RedirectToAction("List", new { msg = "Delete", Status = Status });
                    }

                    Status = "(Error :" + reply.Error.Code + ".) " + reply.Error.Message;

                    return RedirectToAction("List", new { msg = "Invalid", Status = Status });

                }
            }
            catch (RpcException ex)
            {
                if (ex.Status.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    return RedirectToAction("PermissionDenied", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unknown)
                    return RedirectToAction("Unknown", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                else if (ex.Status.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                    return RedirectToAction("Unauthenticated", "Error", new { tag = "Error", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ")" });

                else
                    return RedirectToAction("List", "Residence", new { msg = "Invalid", Status = ex.Status.Detail + " (" + ex.Status.StatusCode.ToString() + ") Internal Server Error." });
            }
        }
        #endregion
    }
}
