/*
 * Builds the dashboard page from session values, making a gRPC call whose result depends on the
 * session role. Super administrators get a summary fetched with an empty request. Management
 * admins get one fetched for their residence id. Both calls send the session access token as a
 * bearer header and put the reply in ViewBag for the view.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using SOLRITRA.Web.Utility;
using SOLRITRA.Web.Models;
using Grpc.Net.Client;
using Grpc.Core;

namespace SOLRITRA.Web.Controllers;

public class DashboardController : Controller
{
    private SOLRITRA.Web.Utility.HttpConnect httpConnect = new();
    /// <summary>
    /// Returns the session access token. If there is none, it throws a redirect to SignIn instead,
    /// so the action ends there.
    /// </summary>
    private object GetSessionData(){
        object accesstoken = HttpContext.Session.GetObject("accesstoken")!;
        // This side effect means every call also copies the refresh token into ViewBag.
        ViewBag.Refreshtoken = HttpContext.Session.GetObject("refreshtoken")!;

        if (accesstoken == null){
            throw new RedirectException(RedirectToAction("SignIn", "Authentication"));
        }else{
            return accesstoken;
        }
    }
    public async Task<IActionResult> Index()
    {
        object role = HttpContext.Session.GetObject("role")!;
        ViewBag.ResidenceName = HttpContext.Session.GetObject("residenceName")!;
        ViewBag.Role = role?.ToString();
        object residenceId = HttpContext.Session.GetObject("residenceId")!;

        // The role match is exact and case-sensitive. A null role or any other role skips both
        // calls and renders the view with only the residence name and role.
        if (role != null && role.ToString() == "SuperAdministrator")
        {
            using var channel = httpConnect.Initial();
            var requestSA = new RpcDashboard.RpcDashboardClient(channel);
            var headers = new Metadata();
            // The token is read only inside a role branch, so a missing token redirects only for
            // these two roles.
            headers.Add("Authorization", $"Bearer {GetSessionData()}");
            var emptyBody = new Empty();
            var replySA = await requestSA.SuperAdminProviderAsync(emptyBody, headers);
            await channel.ShutdownAsync();
            ViewBag.SuperAdmin = replySA;
        }

        if (role != null && role.ToString() == "ManagementAdmin")
        {
            using var channel = httpConnect.Initial();
            var request = new RpcDashboard.RpcDashboardClient(channel);
            var input = new DResidenceLookupModel(){
                ResidenceId = residenceId?.ToString()
            };
            var headers = new Metadata();
            headers.Add("Authorization", $"Bearer {GetSessionData()}");
            var reply = await request.ManagementAdminProviderAsync(input, headers);
            await channel.ShutdownAsync();
            ViewBag.ManagementAdmin = reply;
        }

        return View();
    }
}
