/*
 * Checks what each role sees on the dashboard and how the site handles unauthorised visits and
 * backend failures. DashboardTests signs in as admin, manager and guard and compares the figures
 * each page lists. ErrorTests visits each section with a signed-out client and expects a redirect
 * to "/", then repeats list visits as admin while the fixture's backend is down and expects the
 * error page. All three classes share the StandIn collection, so they run one at a time against
 * the same fixture.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class DashboardTests
    {
        private readonly StandIn standIn;

        public DashboardTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public async Task EachRoleSeesItsOwnFigures()
        {
            string admin = await (await standIn.Admin()).Page("/Dashboard/Index");
            string manager = await (await standIn.Manager()).Page("/Dashboard/Index");
            // The guard signs in with seeded credentials through the fixture's general sign-in
            // helper.
            string guard = await (await standIn.SignedIn("guard1@solritra.test", "Guard#2026")).Page("/Dashboard/Index");

            Assert.Contains("<li>Residences: ", admin);
            // The admin sees residence totals but no unit totals.
            Assert.DoesNotContain("<li>Units: ", admin);
            Assert.Contains("Seri Harmoni Residence", manager);
            // The count is read from the fixture's store after the page loads; this holds only
            // because no test in the collection changes bookings in between.
            Assert.Contains($"<li>Facility bookings: {standIn.Store.FacilityBookings.All().Count}</li>", manager);
            Assert.DoesNotContain("<li>Residences: ", manager);
            // A guard's dashboard lists no figures at all.
            Assert.DoesNotContain("<li>", guard);
        }
    }

    [Collection("StandIn")]
    public class ErrorTests
    {
        private readonly StandIn standIn;

        public ErrorTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Theory]
        [InlineData("/Accounts/ViewSoldUnit")]
        [InlineData("/Announcement/List")]
        [InlineData("/Building/List")]
        [InlineData("/Checkpoint/List")]
        [InlineData("/Commitee/Add?cId=99999999-9999-9999-9999-999999999901")]
        [InlineData("/Complaint/List")]
        [InlineData("/DocBanner/List")]
        [InlineData("/FacilityBooking/List")]
        [InlineData("/Facility/List")]
        [InlineData("/Management/List")]
        [InlineData("/Residence/List")]
        [InlineData("/ServiceProvider/List")]
        [InlineData("/Slot/Add")]
        [InlineData("/Technician/List")]
        [InlineData("/Unit/Edit?uId=55555555-5555-5555-5555-555555555511")]
        [InlineData("/User/List")]
        [InlineData("/Visitor/List")]
        public async Task ASignedOutVisitIsSentToSignIn(string url)
        {
            // A fresh, signed-out client is used, so the response is the redirect itself rather
            // than the page it leads to.
            HttpResponseMessage response = await standIn.Browser().GetAsync(url);

            // Location is null when there is no redirect; the null-conditional turns that into a
            // failed assertion rather than an exception.
            Assert.Equal("/", response.Headers.Location?.OriginalString);
        }

        [Theory]
        [InlineData("/Announcement/List")]
        [InlineData("/Building/List")]
        [InlineData("/Commitee/List")]
        [InlineData("/Complaint/List")]
        [InlineData("/DocBanner/List")]
        [InlineData("/FacilityBooking/List")]
        [InlineData("/Facility/List")]
        [InlineData("/Inquiry/List")]
        [InlineData("/Management/List")]
        [InlineData("/Residence/List")]
        [InlineData("/ServiceProvider/List")]
        [InlineData("/Slot/List")]
        [InlineData("/User/List")]
        [InlineData("/Visitor/List")]
        public async Task AListTheBackendCannotGiveEndsOnTheErrorPage(string url)
        {
            HttpClient browser = await standIn.Admin();

            // The request is made only while the fixture holds the backend down, so each list page
            // hits the failure path.
            HttpResponseMessage response = await standIn.WhileBackendIsDown(() => browser.GetAsync(url));

            Assert.StartsWith("/Error/Unknown?msg=Error&Status=", response.Headers.Location?.OriginalString);
            // Following the redirect must show the error text for the failed call.
            Assert.Contains("(Unavailable) Internal Server Error.", await browser.Page(response));
        }

        [Fact]
        public async Task AnErrorPageShowsItsStatus()
        {
            // The Status query value, once URL-decoded, must appear on the error page as sent.
            Assert.Contains("Not yours (PermissionDenied)", await standIn.Browser().Page("/Error/PermissionDenied?msg=Error&Status=Not%20yours%20(PermissionDenied)"));
        }
    }
}
