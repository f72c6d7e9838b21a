/*
 * Drives the complaint pages through an HTTP client signed in as a manager from the shared StandIn
 * fixture. The tests cover filing a complaint with an attached file, filtering the list by status
 * and date range, changing a status, loading a building's units, downloading the attachment and
 * deleting. Each test puts a fresh GUID in its subject so that rows left by other tests in the
 * collection cannot satisfy its assertions. Most tests first file a complaint, then read the
 * filtered list and take the complaint's id from its row before acting on it.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, so these classes take
    /// turns against the same fixture.
    /// </summary>
    [Collection("StandIn")]
    public class ComplaintTests
    {
        /// <summary>
        /// Sent as the attached file's body; the download test compares the returned bytes with
        /// this same array.
        /// </summary>
        private static readonly byte[] Proof = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 1 };

        private readonly StandIn standIn;

        public ComplaintTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Files a complaint with a proof image and no message, and returns the page it lands on.
        /// </summary>
        private static async Task<string> FileComplaint(HttpClient browser, string subject, string status)
        {
            // An empty-GUID ComplaintId makes the post a new complaint, while
            // ChangeAComplaintsStatus posts a real id to the same endpoint to update one.
            return await browser.Page(await browser.PostFiles("/Complaint/Add",
                new[] { ("ComplaintId", Guid.Empty.ToString()), ("Subject", subject), ("Message", ""), ("Status", status) },
                ("ComplaintDocs", "leak.png", "image/png", Proof)));
        }

        private static Task<string> Listed(HttpClient browser, string status)
        {
            // The date, building and unit filters are sent blank, so callers rely on ListStatus
            // alone to pick the rows they check.
            return browser.Page($"/Complaint/List?byFilter=true&FromDate=&ToDate=&Building=&Unit=&ListStatus={status}");
        }

        [Fact]
        public async Task FileAComplaintWithAProofAndNoMessage()
        {
            HttpClient browser = await standIn.Manager();
            // The "N" format gives 32 hex digits with no hyphens, so the subject is unique and
            // contains no regex metacharacters for the Matches check.
            string subject = "Leak " + Guid.NewGuid().ToString("N");

            string page = await FileComplaint(browser, subject, "Pending");

            Assert.Contains($"Success: Complaint {subject} filed.", page);
            // The pattern requires adjacent cells: the subject, an empty message cell for the
            // blank message, then the status, with only whitespace between them.
            Assert.Matches($"<td>{subject}</td>\\s*<td></td>\\s*<td>Pending</td>", await Listed(browser, "Pending"));
        }

        [Fact]
        public async Task FilterComplaintsByStatusAndDays()
        {
            HttpClient browser = await standIn.Manager();
            string tag = Guid.NewGuid().ToString("N");
            await FileComplaint(browser, "Pending " + tag, "Pending");
            await FileComplaint(browser, "Processing " + tag, "Processing");
            // Uses local time in yyyy-MM-dd form, so the range below covers the complaints just
            // filed.
            string today = DateTime.Now.ToString("yyyy-MM-dd");

            // Without byFilter, the list must not show the new complaints; the first assertion
            // checks that.
            string unfiltered = await browser.Page("/Complaint/List");
            string processing = await Listed(browser, "Processing");
            // ListStatus=Snull with today's range is expected to return both complaints whatever
            // their status.
            string any = await browser.Page($"/Complaint/List?byFilter=true&FromDate={today}&ToDate={today}&ListStatus=Snull");
            // A range covering all of last year must leave out today's complaints and still echo
            // FromDate back into the form field.
            string lastYear = await browser.Page($"/Complaint/List?byFilter=true&FromDate={DateTime.Now.Year - 1}-01-01&ToDate={DateTime.Now.Year - 1}-12-31&ListStatus=Snull");

            Assert.DoesNotContain(tag, unfiltered);
            Assert.Contains("Processing " + tag, processing);
            Assert.DoesNotContain("Pending " + tag, processing);
            Assert.Contains("Pending " + tag, any);
            Assert.Contains("Processing " + tag, any);
            Assert.DoesNotContain(tag, lastYear);
            Assert.Contains($"name=\"FromDate\" value=\"{DateTime.Now.Year - 1}-01-01\"", lastYear);
        }

        [Fact]
        public async Task ChangeAComplaintsStatus()
        {
            HttpClient browser = await standIn.Manager();
            string subject = "Lift " + Guid.NewGuid().ToString("N");
            await FileComplaint(browser, subject, "Pending");
            // The edit-link prefix selects which id in the subject's row is returned.
            string id = (await Listed(browser, "Pending")).IdInRow(subject, "/Complaint/Add?cId=");

            string form = await browser.Page($"/Complaint/Add?cId={id}");
            // Reposting the existing id with a new message and status updates the complaint in
            // place rather than adding one.
            string updated = await browser.Page(await browser.Post("/Complaint/Add", ("ComplaintId", id), ("Subject", subject), ("Message", "Fixed"), ("Status", "Finished")));

            // The edit form must show the stored status preselected.
            Assert.Contains("<option value=\"Pending\" selected=\"selected\">", form);
            Assert.Contains($"Update: Complaint {subject} updated.", updated);
            Assert.DoesNotContain(subject, await Listed(browser, "Pending"));
            Assert.Matches($"<td>{subject}</td>\\s*<td>Fixed</td>\\s*<td>Finished</td>", await Listed(browser, "Finished"));
        }

        [Fact]
        public async Task TheUnitDropdownListsTheSoldUnitsOfABuilding()
        {
            HttpClient browser = await standIn.Manager();

            // The building id is a fixed seeded value; the returned JSON must contain unit A-1-1
            // and must not contain A-2-2.
            string units = await (await browser.Post("/Complaint/AjaxMethod", ("buildingId", "33333333-3333-3333-3333-33333333333a"))).Content.ReadAsStringAsync();

            Assert.Contains("\"unitPrefix\":\"A-1-1\"", units);
            Assert.DoesNotContain("A-2-2", units);
        }

        [Fact]
        public async Task DownloadAComplaintsProof()
        {
            HttpClient browser = await standIn.Manager();
            string subject = "Proof " + Guid.NewGuid().ToString("N");
            await FileComplaint(browser, subject, "Pending");
            // Here the download-link prefix is used, so the returned id is the attachment's, not
            // the complaint's.
            string documentId = (await Listed(browser, "Pending")).IdInRow(subject, "/Complaint/GetDocumentById?id=");

            HttpResponseMessage file = await browser.GetAsync($"/Complaint/GetDocumentById?id={documentId}");
            // A random GUID matches no document, so the page shows the not-found message instead
            // of a file.
            string missing = await browser.Page($"/Complaint/GetDocumentById?id={Guid.NewGuid()}");

            Assert.Equal(Proof, await file.Content.ReadAsByteArrayAsync());
            Assert.Equal("image/png", file.Content.Headers.ContentType.MediaType);
            Assert.Contains("Invalid: Document not found.", missing);
        }

        [Fact]
        public async Task DeleteAComplaint()
        {
            HttpClient browser = await standIn.Manager();
            string subject = "Delete " + Guid.NewGuid().ToString("N");
            await FileComplaint(browser, subject, "Pending");
            string list = await Listed(browser, "Pending");
            string id = list.IdInRow(subject, "/Complaint/Add?cId=");

            await browser.AssertOnlyItsFormPosts($"/Complaint/DeleteComplaint?cId={id}");
            string deleted = await browser.Page(await browser.Press(list, $"/Complaint/DeleteComplaint?cId={id}"));
            // Pressing delete again from the same, now outdated list page targets an id that is
            // already gone, which must yield the 404 message.
            string again = await browser.Page(await browser.Press(list, $"/Complaint/DeleteComplaint?cId={id}"));

            Assert.Contains("Delete: Complaint deleted.", deleted);
            Assert.DoesNotContain(subject, await Listed(browser, "Pending"));
            Assert.Contains("Invalid: (Error :404.) Complaint not found.", again);
        }
    }
}
