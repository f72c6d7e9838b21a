/*
 * Exercises the slot pages as a manager. Two slots are added for one facility, one is edited and
 * one deleted, and the tests read the list HTML to check each row's cells in order. Slot names
 * carry a random six-character suffix so they stay distinct among the rows in the shared fixture.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class SlotTests
    {
        /// <summary>
        /// The list must render this facility id as Swimming Pool, as the row assertions below
        /// require.
        /// </summary>
        private const string Pool = "44444444-4444-4444-4444-444444444401";
        private readonly StandIn standIn;

        public SlotTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Every added slot gets the same time window, capacity and status, so only the facility
        /// and the name tell rows apart.
        /// </summary>
        private static Task<HttpResponseMessage> AddSlot(HttpClient browser, string facility, string name)
        {
            return browser.Post("/Slot/Add", ("SlotId", Guid.Empty.ToString()), ("Facility", facility), ("SlotName", name),
                ("From", "08:00"), ("To", "10:00"), ("People", "12"), ("Status", "Active"));
        }

        [Fact]
        public async Task TwoSlotsAreListedWithTheirFacilityAndAnEditKeepsIt()
        {
            HttpClient browser = await standIn.Manager();
            string morning = "Morning " + Guid.NewGuid().ToString("N")[..6], evening = "Evening " + Guid.NewGuid().ToString("N")[..6];

            string added = await browser.Page(await AddSlot(browser, Pool, morning));
            await AddSlot(browser, Pool, evening);
            string id = (await browser.Page("/Slot/List")).IdInRow(evening, "/Slot/Add?sId=");
            string form = await browser.Page($"/Slot/Add?sId={id}");
            // The edit omits the Facility field, so the evening row must still show the pool to
            // prove the facility is kept. The new times, people count and status must replace the
            // old ones.
            string list = await browser.Page(await browser.Post("/Slot/Add", ("SlotId", id), ("SlotName", evening), ("From", "18:00"),
                ("To", "20:00"), ("People", "8"), ("Status", "Pending")));

            Assert.Contains($"Slot {morning} created.", added);
            Assert.Contains("name=\"From\" value=\"08:00\"", form);
            // The \s* between cells tolerates whitespace in the rendered table, while the cells
            // must still come in the order name, facility, from, to, people, status.
            Assert.Matches($@"<td>{morning}</td>\s*<td>Swimming Pool</td>\s*<td>08:00</td>", list);
            Assert.Matches($@"<td>{evening}</td>\s*<td>Swimming Pool</td>\s*<td>18:00</td>\s*<td>20:00</td>\s*<td>8</td>\s*<td>Pending</td>", list);
        }

        [Fact]
        public async Task DeletingASlotRemovesItFromTheList()
        {
            HttpClient browser = await standIn.Manager();
            string name = "Noon " + Guid.NewGuid().ToString("N")[..6];
            await AddSlot(browser, Pool, name);
            string page = await browser.Page("/Slot/List");
            string id = page.IdInRow(name, "/Slot/Add?sId=");

            await browser.AssertOnlyItsFormPosts($"/Slot/DeleteSlot?sId={id}");
            // The delete is pressed from the list page fetched earlier, whose form carries this
            // slot's id.
            string list = await browser.Page(await browser.Press(page, $"/Slot/DeleteSlot?sId={id}"));

            Assert.Contains("Slot deleted.", list);
            Assert.DoesNotContain(name, list);
        }
    }
}
