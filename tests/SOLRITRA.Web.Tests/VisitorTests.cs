/*
 * Checks the visitor list as a manager against the seeded visitors. It covers filtering by
 * building, unit, date range and status, the JSON endpoint that fills the unit dropdown, and
 * deleting a visitor twice. Each filter is a GET with byFilter=true, and the tests compare which
 * seeded visitor names appear in each result page.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class VisitorTests
    {
        /// <summary>
        /// Seeded building and sold-unit ids; the dropdown data shows this unit as A-1-1.
        /// </summary>
        private const string TowerA = "33333333-3333-3333-3333-33333333333a";
        private const string AhmadsUnit = "55555555-5555-5555-5555-555555555511";

        private readonly StandIn standIn;

        public VisitorTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public async Task VisitorsAreFilteredByBuildingUnitDateAndStatus()
        {
            HttpClient browser = await standIn.Manager();

            string form = await browser.Page("/Visitor/List");
            // ListStatus=0 with blank dates leaves only the building and unit to narrow the list,
            // and the chosen building must come back selected.
            string page = await browser.Page($"/Visitor/List?byFilter=true&FromDate=&ToDate=&Building={TowerA}&Unit={AhmadsUnit}&ListStatus=0");
            string otherBuilding = await browser.Page("/Visitor/List?byFilter=true&FromDate=&ToDate=&Building=33333333-3333-3333-3333-33333333333b&ListStatus=0");
            // With FromDate equal to ToDate, only visitors of that single day are kept.
            string byDate = await browser.Page("/Visitor/List?byFilter=true&FromDate=2026-12-01&ToDate=2026-12-01&ListStatus=0");
            string byStatus = await browser.Page("/Visitor/List?byFilter=true&FromDate=&ToDate=&ListStatus=Pending");

            Assert.Contains($"<option value=\"{TowerA}\">Tower A</option>", form);
            // The page's script posts to AjaxMethod for the unit dropdown, which the next test
            // calls directly.
            Assert.Contains("fetch('/Visitor/AjaxMethod'", form);
            Assert.Contains("<td>Siti Aminah</td>", page);
            Assert.Contains("<td>Aircon Service Co</td>", page);
            Assert.DoesNotContain("Express Couriers", page);
            Assert.Contains($"<option value=\"{TowerA}\" selected=\"selected\">", page);
            Assert.DoesNotContain("Siti Aminah", otherBuilding);
            Assert.Contains("Siti Aminah", byDate);
            Assert.DoesNotContain("Aircon Service Co", byDate);
            Assert.Contains("name=\"FromDate\" value=\"2026-12-01\"", byDate);
            Assert.Contains("Aircon Service Co", byStatus);
            Assert.DoesNotContain("Siti Aminah", byStatus);
        }

        [Fact]
        public async Task TheUnitDropdownGetsTheSoldUnitsOfTheBuilding()
        {
            // The reply uses camelCase names and lists the sold units of the building, which must
            // not include A-2-2.
            HttpResponseMessage reply = await (await standIn.Manager()).Post("/Visitor/AjaxMethod", ("buildingId", TowerA));
            string json = await reply.Content.ReadAsStringAsync();

            Assert.Contains($"\"unitId\":\"{AhmadsUnit}\"", json);
            Assert.Contains("\"unitPrefix\":\"A-1-1\"", json);
            Assert.DoesNotContain("A-2-2", json);
        }

        [Fact]
        public async Task DeletingAVisitorRemovesItOnce()
        {
            HttpClient browser = await standIn.Manager();
            string list = await browser.Page("/Visitor/List?byFilter=true&FromDate=&ToDate=");
            string visitor = list.IdInRow("Express Couriers", "/Visitor/DeleteVisitor?vId=");

            await browser.AssertOnlyItsFormPosts($"/Visitor/DeleteVisitor?vId={visitor}");
            string page = await browser.Page(await browser.Press(list, $"/Visitor/DeleteVisitor?vId={visitor}"));
            // The second press reuses the stale list, whose form still holds the removed visitor's
            // id, so the server reports the visitor as not found.
            string again = await browser.Page(await browser.Press(list, $"/Visitor/DeleteVisitor?vId={visitor}"));

            Assert.Contains("Delete: Visitor deleted.", page);
            Assert.Contains("Invalid: (Error :404.) Visitor not found.", again);
            Assert.DoesNotContain("Express Couriers", await browser.Page("/Visitor/List?byFilter=true&FromDate=&ToDate="));
        }
    }
}
