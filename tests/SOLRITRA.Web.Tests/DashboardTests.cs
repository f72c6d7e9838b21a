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
            string guard = await (await standIn.SignedIn("guard1@solritra.test", "Guard#2026")).Page("/Dashboard/Index");

            Assert.Contains("<li>Residences: ", admin);
            Assert.DoesNotContain("<li>Units: ", admin);
            Assert.Contains("Seri Harmoni Residence", manager);
            Assert.Contains($"<li>Facility bookings: {standIn.Store.FacilityBookings.All().Count}</li>", manager);
            Assert.DoesNotContain("<li>Residences: ", manager);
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

        [Fact]
        public async Task ASignedOutVisitLandsOnUnauthenticatedWithTheBackendsMessage()
        {
            HttpClient browser = standIn.Browser();

            HttpResponseMessage response = await browser.GetAsync("/User/List");
            string page = await browser.Page(response);

            Assert.StartsWith("/Error/Unauthenticated", response.Headers.Location.OriginalString);
            Assert.Contains("the access token is missing, invalid or expired (Unauthenticated)", page);
        }

        [Fact]
        public async Task AnErrorPageShowsItsStatus()
        {
            Assert.Contains("Not yours (PermissionDenied)", await standIn.Browser().Page("/Error/PermissionDenied?msg=Error&Status=Not%20yours%20(PermissionDenied)"));
        }
    }
}
