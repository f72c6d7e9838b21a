/*
 * Checks sign-in, sign-out, password reset and token refresh. StandIn supplies browsers that start
 * either signed out or signed in as manager. The extern alias reaches the backend assembly's
 * Tokens service through StandIn.Backend's services, which lets one test mint a reset token that
 * has already expired. The reset tests read the mail StandIn captured, through LastMailTo, to get
 * the link and its token.
 */
extern alias backend;

using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Tokens = backend::SOLRITRA.Backend.Tokens;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class AuthenticationTests
    {
        private readonly StandIn standIn;

        public AuthenticationTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public async Task SignInPageShowsTheForm()
        {
            // A new browser with no session is given the form.
            string page = await standIn.Browser().Page("/Authentication/SignIn");

            Assert.Contains("action=\"/Authentication/SignIn\"", page);
            Assert.Contains("name=\"Email\"", page);
            Assert.Contains("name=\"PasswordHash\"", page);
        }

        [Fact]
        public async Task SignInFollowsOnlyALocalReturnUrl()
        {
            // Each post uses its own new browser, so the first sign-in's cookies cannot affect the
            // second.
            HttpResponseMessage local = await standIn.Browser().Post("/Authentication/SignIn",
                ("Email", StandIn.ManagerEmail), ("PasswordHash", StandIn.ManagerPassword), ("ReturnUrl", "/Building/List"));
            HttpResponseMessage foreign = await standIn.Browser().Post("/Authentication/SignIn",
                ("Email", StandIn.ManagerEmail), ("PasswordHash", StandIn.ManagerPassword), ("ReturnUrl", "http://example.com/"));

            Assert.Equal("/Building/List", local.Headers.Location.OriginalString);
            // A ReturnUrl on another host is ignored and the default dashboard is used.
            Assert.Equal("/Dashboard/Index", foreign.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task SignInWithAWrongPasswordShowsTheBackendsMessage()
        {
            HttpClient browser = standIn.Browser();
            string page = await browser.Page(await browser.Post("/Authentication/SignIn", ("Email", StandIn.ManagerEmail), ("PasswordHash", "wrong")));

            Assert.Contains("Invalid email or password.", page);
        }

        [Fact]
        public async Task SignInWithEmptyFieldsNamesThem()
        {
            HttpClient browser = standIn.Browser();
            string page = await browser.Page(await browser.Post("/Authentication/SignIn", ("Email", ""), ("PasswordHash", "")));

            Assert.Contains("Email Required", page);
            Assert.Contains("Password Required", page);
        }

        [Fact]
        public async Task SignOutEndsTheSession()
        {
            HttpClient browser = await standIn.Manager();

            HttpResponseMessage response = await browser.GetAsync("/Authentication/Logout");
            string signIn = await browser.Page("/Authentication/SignIn");

            // Logout redirects to the site root.
            Assert.Equal("/", response.Headers.Location.OriginalString);
            Assert.Contains("name=\"PasswordHash\"", signIn);
            // The dashboard's Units line shows for a signed-in browser, as the refresh test
            // confirms, so its absence here shows the session has ended.
            Assert.DoesNotContain("<li>Units:", await browser.Page("/Dashboard/Index"));
        }

        [Fact]
        public async Task ForgotPasswordMailsAResetLink()
        {
            HttpClient browser = standIn.Browser();

            string sent = await browser.Page(await browser.Post("/Authentication/ForgotPassword", ("Email", "priya@solritra.test")));
            // An unknown address gets a message on the page and no reset link.
            string unknown = await browser.Page(await browser.Post("/Authentication/ForgotPassword", ("Email", "nobody@solritra.test")));

            Assert.Contains("Reset password link sent", sent);
            Assert.Contains("/Authentication/ResetPassword?token=", standIn.LastMailTo("priya@solritra.test"));
            Assert.Contains("No account has this email.", unknown);
        }

        [Fact]
        public async Task ResetPasswordFromTheMailedLinkSetsTheNewPassword()
        {
            HttpClient browser = standIn.Browser();
            await browser.Post("/Authentication/ForgotPassword", ("Email", "ahmad@solritra.test"));
            // The mail text is split at " at " to get the link, and the link at token= to get the
            // token, so this test depends on the mail's wording.
            string link = standIn.LastMailTo("ahmad@solritra.test").Split(" at ")[1];
            string token = link.Split("token=")[1];

            // The mailed link is absolute, so its host prefix is stripped before the test browser
            // requests it.
            string form = await browser.Page(link.Replace("http://127.0.0.1:5080", ""));
            // The mismatched post comes first and uses the same token as the matching one, so a
            // failed attempt must leave the token usable.
            string mismatch = await browser.Page(await browser.Post("/Authentication/ResetPassword", ("Token", token), ("PasswordHash", "Ahmad#1"), ("ConfirmPassword", "Ahmad#2")));
            string done = await browser.Page(await browser.Post("/Authentication/ResetPassword", ("Token", token), ("PasswordHash", "Ahmad#1"), ("ConfirmPassword", "Ahmad#1")));

            Assert.Contains(token, form);
            Assert.Contains("Password does not match.", mismatch);
            Assert.Contains("Password changed.", done);
            // Signing in with the new password proves it was stored.
            await standIn.SignedIn("ahmad@solritra.test", "Ahmad#1");
        }

        [Fact]
        public async Task AnExpiredResetLinkIsRefused()
        {
            // A lifetime of minus five minutes gives a token that expired before it is used.
            string expired = standIn.Backend.Services.GetRequiredService<Tokens>().ResetToken("66666666-6666-6666-6666-666666666603", TimeSpan.FromMinutes(-5));
            HttpClient browser = standIn.Browser();

            string page = await browser.Page(await browser.Post("/Authentication/ResetPassword", ("Token", expired), ("PasswordHash", "Priya#1"), ("ConfirmPassword", "Priya#1")));

            Assert.Contains("Password reset link timeout.", page);
        }

        [Fact]
        public async Task RefreshTokenGetsNewTokensForASignedInUserOnly()
        {
            HttpClient browser = await standIn.Manager();

            HttpResponseMessage refreshed = await browser.GetAsync("/Authentication/RefreshToken");
            // Without a session the refresh redirects to the root.
            HttpResponseMessage signedOut = await standIn.Browser().GetAsync("/Authentication/RefreshToken");
            string dashboard = await browser.Page("/Dashboard/Index");
            // Signing in elsewhere replaces the refresh token this browser holds.
            await standIn.Manager();
            // The replaced refresh token is refused, which is reported by a redirect to the
            // dashboard with Something Went Wrong.
            HttpResponseMessage refused = await browser.GetAsync("/Authentication/RefreshToken");
            string kept = await browser.Page("/Dashboard/Index");

            Assert.Equal("/Dashboard/Index?Success=Generated%20Successfully", refreshed.Headers.Location.OriginalString);
            Assert.Contains("<li>Units: ", dashboard);
            Assert.Equal("/", signedOut.Headers.Location.OriginalString);
            Assert.Equal("/Dashboard/Index?Success=Something%20Went%20Wrong", refused.Headers.Location.OriginalString);
            // The refused refresh does not sign this browser out; its dashboard still shows the
            // Units line.
            Assert.Contains("<li>Units: ", kept);
        }
    }
}
