using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace SOLRITRA.Web.Utility
{
    /// <summary>
    /// Thrown by a helper whose action must end in a redirect, such as GetSessionData when the
    /// session holds no access token; RedirectFilter returns its result.
    /// </summary>
    public class RedirectException : Exception
    {
        public RedirectException(IActionResult result)
        {
            Result = result;
        }

        public IActionResult Result { get; }
    }

    public class RedirectFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            if (context.Exception is RedirectException redirect)
                context.Result = redirect.Result;
        }
    }
}
