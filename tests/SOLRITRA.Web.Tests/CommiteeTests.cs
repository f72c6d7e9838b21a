/*
 * Adds, edits and deletes committee members as manager. The unit text carries a fresh Guid so that
 * each test finds its rows by unit in the shared StandIn data, and member ids are read from the
 * row's edit link. Add always sends an empty contact number, and the edit test fills one in.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class CommiteeTests
    {
        private readonly StandIn standIn;

        public CommiteeTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Adds a committee member with no contact number and returns the page it lands on.
        /// </summary>
        private static async Task<string> Add(HttpClient browser, string name, string unit, string position)
        {
            // Unit is posted as free text, so a Guid suffix can be appended to it.
            return await browser.Page(await browser.Post("/Commitee/Add",
                ("CommiteeId", Guid.Empty.ToString()), ("Name", name), ("Unit", unit), ("Position", position), ("ContactNumber", "")));
        }

        [Fact]
        public async Task AddTwoMembersAndListThem()
        {
            HttpClient browser = await standIn.Manager();
            string tag = Guid.NewGuid().ToString("N");

            string added = await Add(browser, "Ahmad Rahman", "A-1-1 " + tag, "Chairman");
            await Add(browser, "John Outsider", "A-2-1 " + tag, "Treasurer");
            string list = await browser.Page("/Commitee/List");

            Assert.Contains("Success: Ahmad Rahman added to the committee.", added);
            // The trailing empty cell is the blank contact number.
            Assert.Matches($"<td>Ahmad Rahman</td>\\s*<td>A-1-1 {tag}</td>\\s*<td>Chairman</td>\\s*<td></td>", list);
            Assert.Matches($"<td>John Outsider</td>\\s*<td>A-2-1 {tag}</td>\\s*<td>Treasurer</td>", list);
        }

        [Fact]
        public async Task EditAMember()
        {
            HttpClient browser = await standIn.Manager();
            string unit = "A-2-1 " + Guid.NewGuid().ToString("N");
            await Add(browser, "Priya Nair", unit, "Treasurer");
            // The row is found by its unique unit text, because names repeat across tests.
            string id = (await browser.Page("/Commitee/List")).IdInRow(unit, "/Commitee/Add?cId=");

            string form = await browser.Page($"/Commitee/Add?cId={id}");
            // Posting the existing id to Add updates that member.
            string list = await browser.Page(await browser.Post("/Commitee/Add",
                ("CommiteeId", id), ("Name", "Priya Nair"), ("Unit", unit), ("Position", "Vice chairman"), ("ContactNumber", "013-1112222")));

            Assert.Contains("name=\"Position\" value=\"Treasurer\"", form);
            Assert.Contains("Update: Committee member Priya Nair updated.", list);
            Assert.Matches($"<td>{unit}</td>\\s*<td>Vice chairman</td>\\s*<td>013-1112222</td>", list);
        }

        [Fact]
        public async Task DeleteAMember()
        {
            HttpClient browser = await standIn.Manager();
            string unit = "A-1-1 " + Guid.NewGuid().ToString("N");
            await Add(browser, "Ahmad Rahman", unit, "Secretary");
            string list = await browser.Page("/Commitee/List");
            string id = list.IdInRow(unit, "/Commitee/Add?cId=");

            await browser.AssertOnlyItsFormPosts($"/Commitee/DeleteCommitee?cId={id}");
            // The delete is pressed from the list fetched before it.
            string deleted = await browser.Page(await browser.Press(list, $"/Commitee/DeleteCommitee?cId={id}"));

            Assert.Contains("Delete: Committee member deleted.", deleted);
            // The unique unit text must be gone from the page.
            Assert.DoesNotContain(unit, deleted);
        }
    }
}
