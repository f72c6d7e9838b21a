/*
 * Creates, edits, lists and deletes facilities as an admin through the shared StandIn fixture.
 * Create posts the same form for both create and edit, and the id decides which of the two
 * happens. Other test classes call Create to set up facilities they need.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class FacilityTests
    {
        private readonly StandIn standIn;

        public FacilityTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// The default empty-GUID id creates a facility; passing an existing id updates that
        /// facility under the new name.
        /// </summary>
        public static Task<HttpResponseMessage> Create(HttpClient browser, string name, string id = "00000000-0000-0000-0000-000000000000")
        {
            return browser.Post("/Facility/Add", ("FacilityId", id), ("Name", name), ("Description", ""), ("Status", "Active"));
        }

        [Fact]
        public async Task AFacilityIsCreatedThenEditedWithItsToasts()
        {
            HttpClient browser = await standIn.Admin();

            string created = await browser.Page(await Create(browser, "Sauna"));
            string id = (await browser.Page("/Facility/List")).IdInRow("Sauna", "/Facility/Add?fId=");
            string form = await browser.Page($"/Facility/Add?fId={id}");
            // Reposting with the found id turns the second call into an update, which lands on the
            // list with an update toast.
            string list = await browser.Page(await Create(browser, "Steam Sauna", id));

            Assert.Contains("Success: Facility Sauna created.", created);
            Assert.Contains("value=\"Sauna\"", form);
            Assert.Contains("Update: Facility Steam Sauna updated.", list);
        }

        [Fact]
        public async Task TheListShowsEachFacility()
        {
            string list = await (await standIn.Admin()).Page("/Facility/List");

            // The cells must sit next to each other with no whitespace between them.
            Assert.Contains("<td>Swimming Pool</td><td>Level 5</td><td>Active</td>", list);
        }

        [Fact]
        public async Task ADeletedFacilityLeavesTheList()
        {
            HttpClient browser = await standIn.Admin();
            await Create(browser, "Squash Court");
            string page = await browser.Page("/Facility/List");
            string id = page.IdInRow("Squash Court", "/Facility/Add?fId=");

            await browser.AssertOnlyItsFormPosts($"/Facility/DeleteFacility?fId={id}");
            // The list returned after deleting must no longer contain the name.
            string list = await browser.Page(await browser.Press(page, $"/Facility/DeleteFacility?fId={id}"));

            Assert.Contains("Delete: Facility deleted.", list);
            Assert.DoesNotContain("Squash Court", list);
        }

        [Fact]
        public async Task AMissingFacilitySendsItsErrorToTheFacilityList()
        {
            HttpClient browser = await standIn.Admin();

            // An unknown id on the edit form must end on a page showing the not-found message.
            string page = await browser.Page($"/Facility/Add?fId={Guid.NewGuid()}");

            Assert.Contains("Invalid: Facility not found.", page);
        }
    }
}
