/*
 * Adds, edits and deletes inquiries through a manager's HTTP client from the shared StandIn
 * fixture. The Ask helper creates an inquiry and returns its id, which the edit and delete tests
 * then use. Each question carries a fresh GUID so that its row can be found without matching rows
 * from other tests.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class InquiryTests
    {
        private readonly StandIn standIn;

        public InquiryTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Adds an inquiry with no answer yet and returns its id.
        /// </summary>
        private static async Task<string> Ask(HttpClient browser, string question)
        {
            // The empty-GUID InquiryId makes this a create; no Status field is sent.
            string page = await browser.Page(await browser.Post("/Inquiry/Add", ("InquiryId", Guid.Empty.ToString()), ("Question", question), ("Answer", "")));
            // The check sits inside the helper, so a failed create stops the test before any id
            // lookup.
            Assert.Contains("Success: Inquiry created.", page);
            return (await browser.Page("/Inquiry/List")).IdInRow(question, "/Inquiry/Add?cId=");
        }

        [Fact]
        public async Task AddAnInquiryWithoutAnAnswer()
        {
            HttpClient browser = await standIn.Manager();
            string question = "Pets allowed " + Guid.NewGuid().ToString("N");

            await Ask(browser, question);

            // An inquiry created without a status is listed as Finished with an empty answer.
            Assert.Matches($"<td>{question}</td>\\s*<td></td>\\s*<td>Finished</td>", await browser.Page("/Inquiry/List"));
        }

        [Fact]
        public async Task EditAnInquirysAnswer()
        {
            HttpClient browser = await standIn.Manager();
            string question = "Guests at the pool " + Guid.NewGuid().ToString("N");
            string id = await Ask(browser, question);

            string form = await browser.Page($"/Inquiry/Add?cId={id}");
            // Reposting the id with an answer and status Active updates the same inquiry.
            string list = await browser.Page(await browser.Post("/Inquiry/Add", ("InquiryId", id), ("Question", question), ("Answer", "With a resident"), ("Status", "Active")));

            Assert.Contains($"<textarea name=\"Question\">{question}</textarea>", form);
            // The form shows the stored status, Finished, as selected before the edit.
            Assert.Contains("<option value=\"Finished\" selected=\"selected\">Finished</option>", form);
            Assert.Contains("Update: Inquiry updated.", list);
            Assert.Matches($"<td>{question}</td>\\s*<td>With a resident</td>\\s*<td>Active</td>", list);
        }

        [Fact]
        public async Task DeleteAnInquiry()
        {
            HttpClient browser = await standIn.Manager();
            string question = "Parking " + Guid.NewGuid().ToString("N");
            string id = await Ask(browser, question);

            string list = await browser.Page("/Inquiry/List");

            await browser.AssertOnlyItsFormPosts($"/Inquiry/DeleteInquiry?cId={id}");
            // The page after deleting is the list, so the question's absence shows the row is
            // gone.
            string deleted = await browser.Page(await browser.Press(list, $"/Inquiry/DeleteInquiry?cId={id}"));

            Assert.Contains("Delete: Inquiry deleted.", deleted);
            Assert.DoesNotContain(question, deleted);
        }
    }
}
