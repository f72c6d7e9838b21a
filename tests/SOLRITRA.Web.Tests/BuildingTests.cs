/*
 * Creates, edits, lists and deletes buildings as admin, posting the same Add form both to insert
 * and to update. Create is public and static and fills every field with fixed values. With the
 * default id it adds a building, and with an existing building's id it updates that building, as
 * the first test shows.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class BuildingTests
    {
        private readonly StandIn standIn;

        public BuildingTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        public static Task<HttpResponseMessage> Create(HttpClient browser, string name, string id = "00000000-0000-0000-0000-000000000000")
        {
            // Prefix K, 3 floors and 2 units per floor are the same on every call, so only the
            // name and id vary.
            return browser.Post("/Building/Add", ("BuildingId", id), ("BuildingName", name), ("BuildingPrefix", "K"),
                ("TotalFloor", "3"), ("UnitPerFloor", "2"), ("Description", ""), ("Status", "Active"));
        }

        [Fact]
        public async Task ABuildingIsCreatedThenEdited()
        {
            HttpClient browser = await standIn.Admin();

            string created = await browser.Page(await Create(browser, "Tower Kenanga"));
            string id = (await browser.Page("/Building/List")).IdInRow("Tower Kenanga", "/Building/Add?bId=");
            string form = await browser.Page($"/Building/Add?bId={id}");
            string list = await browser.Page(await Create(browser, "Tower Kenanga Baru", id));

            Assert.Contains("Success: Building Tower Kenanga created.", created);
            Assert.Contains("value=\"Tower Kenanga\"", form);
            Assert.Contains("Update: Building Tower Kenanga Baru updated.", list);
            // The edit keeps the building's id: the renamed row's edit link carries the same one.
            Assert.Equal(id, list.IdInRow("Tower Kenanga Baru", "/Building/Add?bId="));
        }

        [Fact]
        public async Task TheListShowsEachBuilding()
        {
            string list = await (await standIn.Admin()).Page("/Building/List");

            // Rows of the seeded towers, with cells for name, prefix, floors and units per floor
            // and no whitespace between the cells.
            Assert.Contains("<td>Tower A</td><td>A</td><td>3</td><td>2</td>", list);
            Assert.Contains("<td>Tower B</td><td>B</td><td>2</td><td>2</td>", list);
        }

        [Fact]
        public async Task ADeletedBuildingLeavesTheList()
        {
            HttpClient browser = await standIn.Admin();
            await Create(browser, "Tower Cempaka");
            string page = await browser.Page("/Building/List");
            string id = page.IdInRow("Tower Cempaka", "/Building/Add?bId=");

            await browser.AssertOnlyItsFormPosts($"/Building/DeleteBuilding?bId={id}");
            // The delete is pressed from the list page fetched before it.
            string list = await browser.Page(await browser.Press(page, $"/Building/DeleteBuilding?bId={id}"));

            Assert.Contains("Delete: Building deleted.", list);
            Assert.DoesNotContain("Tower Cempaka", list);
        }
    }
}
