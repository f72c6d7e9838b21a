/*
 * Exercises the manager's facility booking list: filtering by facility, status and date, approving
 * a booking, and deleting one. It relies on seeded facilities and on seeded bookings whose ids end
 * in 01 to 03; the pool holds booking 01 and the hall holds pending booking 02. Approval and
 * deletion are pressed from a list page already loaded, and the list is then reloaded to confirm
 * the change.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class FacilityBookingTests
    {
        /// <summary>
        /// Fixed ids of two seeded facilities.
        /// </summary>
        private const string Pool = "44444444-4444-4444-4444-444444444401";
        private const string Hall = "44444444-4444-4444-4444-444444444402";
        private readonly StandIn standIn;

        public FacilityBookingTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        private static string Filter(string facility, string status)
        {
            // UserId is always the empty GUID, and the dates are blank unless a test rewrites
            // them.
            return $"/FacilityBooking/List?byFilter=true&FromDate=&ToDate=&UserId={Guid.Empty}&FacilityId={facility}&ListStatus={status}";
        }

        [Fact]
        public async Task TheFilterKeepsTheBookingsOfTheFacilityAndStatus()
        {
            HttpClient browser = await standIn.Manager();

            string pending = await browser.Page(Filter(Pool, "Pending"));
            string block = await browser.Page(Filter(Pool, "Block"));
            // A FromDate far in the past must still keep booking 01 and be echoed back into the
            // form.
            string dated = await browser.Page(Filter(Pool, "Pending").Replace("FromDate=&", "FromDate=2000-01-01&"));

            Assert.Contains("fbId=88888888-8888-8888-8888-888888888801", pending);
            Assert.Contains("<td>Ahmad Rahman</td>", pending);
            // Booking 02 belongs to the hall, so the pool's pending list must not show it.
            Assert.DoesNotContain("fbId=88888888-8888-8888-8888-888888888802", pending);
            // Booking 01 is pending, so the Block filter must leave it out.
            Assert.DoesNotContain("fbId=88888888-8888-8888-8888-888888888801", block);
            Assert.Contains("fbId=88888888-8888-8888-8888-888888888801", dated);
            Assert.Contains("name=\"FromDate\" value=\"2000-01-01\"", dated);
        }

        [Fact]
        public async Task ApprovingABookingMakesItActive()
        {
            HttpClient browser = await standIn.Manager();

            string pending = await browser.Page(Filter(Hall, "Pending"));
            // Booking 02 is pending at the hall; this press sets it Active.
            string approve = "/FacilityBooking/StatusUpdateFacilityBooking?fbId=88888888-8888-8888-8888-888888888802&status=Active";

            await browser.AssertOnlyItsFormPosts(approve);
            string list = await browser.Page(await browser.Press(pending, approve));
            string active = await browser.Page(Filter(Hall, "Active"));

            Assert.Contains("Facility booking set to Active.", list);
            Assert.Contains("fbId=88888888-8888-8888-8888-888888888802", active);
        }

        [Fact]
        public async Task ApprovingAMissingBookingSaysSo()
        {
            HttpClient browser = await standIn.Manager();
            string pending = await browser.Page(Filter(Pool, "Pending"));

            // A random fbId matches no booking, so the press returns to the list with a not-found
            // message.
            string list = await browser.Page(await browser.Press(pending, $"/FacilityBooking/StatusUpdateFacilityBooking?fbId={Guid.NewGuid()}&status=Active"));

            Assert.Contains("Facility booking not found.", list);
        }

        [Fact]
        public async Task DeletingABookingRemovesIt()
        {
            HttpClient browser = await standIn.Manager();

            // An empty-GUID facility with Snull is expected to list booking 03, which is then
            // deleted.
            string before = await browser.Page(Filter(Guid.Empty.ToString(), "Snull"));
            string delete = "/FacilityBooking/DeleteFacilityBooking?fbId=88888888-8888-8888-8888-888888888803";

            await browser.AssertOnlyItsFormPosts(delete);
            string list = await browser.Page(await browser.Press(before, delete));
            string all = await browser.Page(Filter(Guid.Empty.ToString(), "Snull"));

            Assert.Contains("Facility booking deleted.", list);
            Assert.DoesNotContain("88888888-8888-8888-8888-888888888803", all);
        }
    }
}
