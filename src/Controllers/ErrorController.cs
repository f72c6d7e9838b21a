/*
 * Three GET error actions each store the request's Status value in TempData under "Error" and
 * render the view that shares the action's name, where that value can be read back.
 */
using Microsoft.AspNetCore.Mvc;

namespace SOLRITRA.Web.Controllers
{
    public class ErrorController : Controller
    {
        // handling http responses
        [HttpGet]
        public IActionResult PermissionDenied(string msg, string Status)
        {
            // TempData holds the value until it is read, so the rendered view can show it.
            TempData["Error"] = Status;
            return View();
        }

        [HttpGet]
        public IActionResult Unknown(string msg, string Status)
        {
            TempData["Error"] = Status;
            return View();
        }
         
        [HttpGet]
        public IActionResult Unauthenticated(string msg, string Status)
        {
            TempData["Error"] = Status;
            return View();
        }
    }
}
