/*
 * Creates, edits, lists, downloads from and deletes management companies as an admin through the
 * shared StandIn fixture. Create always posts the full company form with one text file named after
 * the company, and the id decides whether it creates or updates. ResidenceTests also calls Create
 * to make the company a residence refers to.
 */
using System.Text;
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class ManagementTests
    {
        private readonly StandIn standIn;

        public ManagementTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Posting the default empty-GUID id creates a company, while an existing id updates it;
        /// each call also uploads the given bytes as "&lt;name&gt;.txt".
        /// </summary>
        public static Task<HttpResponseMessage> Create(HttpClient browser, string name, byte[] document, string id = "00000000-0000-0000-0000-000000000000")
        {
            (string, string)[] fields =
            {
                ("ManagementId", id), ("Name", name), ("PhoneNumber", "03-7777 1234"), ("OfficeNumber", ""), ("EmailAddress", "office@pm.test"),
                ("Address1", "2 Jalan Ampang"), ("Address2", ""), ("City", "Kuala Lumpur"), ("State", "KualaLumpur"), ("ZipCode", "50450"),
                ("Country", "Malaysia"), ("Description", ""), ("Status", "Active")
            };
            return browser.PostFiles("/Management/Add", fields, ("ManagementDocs", $"{name}.txt", "text/plain", document));
        }

        [Fact]
        public async Task ACompanyIsCreatedWithADocumentThenEdited()
        {
            HttpClient browser = await standIn.Admin();

            string created = await browser.Page(await Create(browser, "Ampang Facilities", Encoding.UTF8.GetBytes("deed")));
            string id = (await browser.Page("/Management/List")).IdInRow("Ampang Facilities", "/Management/Add?mId=");
            string form = await browser.Page($"/Management/Add?mId={id}");
            // The edit uploads a second file under the new name.
            string list = await browser.Page(await Create(browser, "Ampang Facilities Bhd", Encoding.UTF8.GetBytes("licence"), id));

            Assert.Contains("Success: Management company Ampang Facilities created.", created);
            Assert.Contains("value=\"Ampang Facilities\"", form);
            Assert.Contains("Update: Management company Ampang Facilities Bhd updated.", list);
            Assert.Contains("Ampang Facilities.txt", list);
            // Both file names appear after the update, so an edit adds documents and keeps the
            // ones already stored.
            Assert.Contains("Ampang Facilities Bhd.txt", list);
        }

        [Fact]
        public async Task TheListShowsEachCompany()
        {
            string list = await (await standIn.Admin()).Page("/Management/List");

            Assert.Contains("<td>Harmoni Property Management</td>", list);
        }

        [Fact]
        public async Task ADocumentDownloadsByteForByte()
        {
            HttpClient browser = await standIn.Admin();
            // Includes values at both ends of the byte range, so any change to the bytes in
            // transit would fail the equality check.
            byte[] document = { 0, 1, 2, 250, 255 };
            await Create(browser, "Byte Managers", document);
            string id = (await browser.Page("/Management/List")).IdInRow("Byte Managers", "/Management/GetDocumentById?id=");

            HttpResponseMessage download = await browser.GetAsync($"/Management/GetDocumentById?id={id}");

            Assert.Equal(document, await download.Content.ReadAsByteArrayAsync());
            Assert.Equal("text/plain", download.Content.Headers.ContentType.MediaType);
            // The file name comes from the company name given to Create.
            Assert.Equal("Byte Managers.txt", download.Content.Headers.ContentDisposition.FileName);
        }

        [Fact]
        public async Task ADeletedCompanyLeavesTheList()
        {
            HttpClient browser = await standIn.Admin();
            await Create(browser, "Gone Managers", new byte[] { 1 });
            string page = await browser.Page("/Management/List");
            string id = page.IdInRow("Gone Managers", "/Management/Add?mId=");

            await browser.AssertOnlyItsFormPosts($"/Management/DeleteManagement?mId={id}");
            // The page after deleting is the list, so the name's absence shows the company is
            // gone.
            string list = await browser.Page(await browser.Press(page, $"/Management/DeleteManagement?mId={id}"));

            Assert.Contains("Delete: Management company deleted.", list);
            Assert.DoesNotContain("Gone Managers", list);
        }
    }
}
