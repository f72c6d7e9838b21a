/*
 * Exercises the announcement pages as manager. The tests post announcements with an attached
 * document to one unit or to everyone, edit them, filter the list, download a document, delete,
 * and read the unit dropdown's JSON. Post is the common entry point: it checks the success
 * redirect and then finds the new id in the list by title, so every title carries a fresh Guid to
 * stay unique in the shared StandIn data. The last test makes the add page's backend call fail and
 * expects a redirect to the list.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class AnnouncementTests
    {
        /// <summary>
        /// Tower A and its unit A-1-1, which the list and the edit form render by these names.
        /// </summary>
        private const string TowerA = "33333333-3333-3333-3333-33333333333a";
        private const string UnitA11 = "55555555-5555-5555-5555-555555555511";
        /// <summary>
        /// Arbitrary bytes, including a zero, that the download test expects back unchanged.
        /// </summary>
        private static readonly byte[] Document = { 1, 2, 3, 0, 255, 128 };

        private readonly StandIn standIn;

        public AnnouncementTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Posts an announcement with one document, to a unit of Tower A or (unit "") to all, and returns its id.
        /// </summary>
        private static async Task<string> Post(HttpClient browser, string title, string unit)
        {
            // An empty unit also sends an empty Building. That makes an announcement that went to
            // all rather than to one unit, which the filter test depends on.
            HttpResponseMessage response = await browser.PostFiles("/Announcement/Add",
                new[] { ("AnnouncementId", Guid.Empty.ToString()), ("Title", title), ("Description", "Lift service"), ("AnnouncementType", "Notice"),
                    ("Building", unit == "" ? "" : TowerA), ("Unit", unit) },
                ("AnnouncementDocs", "notice.bin", "application/octet-stream", Document));
            // Checked here so a failed post is reported at the post and not later, when the title
            // is missing from the list.
            Assert.StartsWith("/Announcement/Add?msg=Success", response.Headers.Location.OriginalString);
            // The id is read from the row's edit link.
            return (await browser.Page("/Announcement/List")).IdInRow(title, "/Announcement/Add?aId=");
        }

        [Fact]
        public async Task AddAndEditAnAnnouncement()
        {
            HttpClient browser = await standIn.Manager();
            string title = "Lift " + Guid.NewGuid().ToString("N");
            string id = await Post(browser, title, UnitA11);

            // Fetched before the edit post, so it shows the values as first stored.
            string form = await browser.Page($"/Announcement/Add?aId={id}");
            // The edit leaves out AnnouncementType, Building and Unit and attaches a second file.
            // The row asserts expect the old type, tower and unit to remain and both files to be
            // listed.
            string list = await browser.Page(await browser.PostFiles("/Announcement/Add",
                new[] { ("AnnouncementId", id), ("Title", title + " moved"), ("Description", "Lift service on Tuesday") },
                ("AnnouncementDocs", "more.txt", "text/plain", new byte[] { 65 })));

            Assert.Contains($"value=\"{title}\"", form);
            Assert.Contains("Sent to: Ahmad Rahman", form);
            Assert.Contains("Update: Announcement " + title + " moved updated.", list);
            // The page is cut from the renamed title cell onward so the anchored regex checks that
            // row's cells in order; its first loose cell is the title itself.
            string row = list.Substring(list.IndexOf($"<td>{title} moved</td>"));
            Assert.Matches("^<td>[^<]*</td>\\s*<td>Lift service on Tuesday</td>\\s*<td>Notice</td>\\s*<td>Tower A</td>\\s*<td>A-1-1</td>", row);
            Assert.Contains(">notice.bin</a>", row);
            Assert.Contains(">more.txt</a>", row);
        }

        [Fact]
        public async Task TheUnitDropdownListsTheSoldUnitsOfABuilding()
        {
            HttpClient browser = await standIn.Manager();

            // AjaxMethod's JSON reply is read as raw text, so the camelCase unitId and unitPrefix
            // keys are matched literally.
            string units = await (await browser.Post("/Announcement/AjaxMethod", ("buildingId", TowerA))).Content.ReadAsStringAsync();

            Assert.Contains($"\"unitId\":\"{UnitA11}\",", units);
            Assert.Contains("\"unitPrefix\":\"A-2-1\"", units);
            // A-2-2 must be absent, which is how the test shows that unsold units are left out.
            Assert.DoesNotContain("A-2-2", units);
        }

        [Fact]
        public async Task FilteringTheListByUnitAndDaysShowsOnlyWhatWentToThem()
        {
            HttpClient browser = await standIn.Manager();
            string tag = Guid.NewGuid().ToString("N");
            await Post(browser, "All " + tag, "");
            await Post(browser, "Unit " + tag, UnitA11);

            string all = await browser.Page("/Announcement/List");
            // Filtering by Tower A and A-1-1 keeps the unit announcement and drops the one sent to
            // all, so an announcement to all is not counted as reaching each unit.
            string unit = await browser.Page($"/Announcement/List?byFilter=true&Building={TowerA}&Unit={UnitA11}");
            // The sold unit the accounts tests use; neither announcement here went to it.
            string otherUnit = await browser.Page($"/Announcement/List?byFilter=true&Building={TowerA}&Unit=55555555-5555-5555-5555-555555555521");
            string today = DateTime.Now.ToString("yyyy-MM-dd"), tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            string byToday = await browser.Page($"/Announcement/List?byFilter=true&FromDate={today}&ToDate={today}");
            // A FromDate of tomorrow with an open ToDate must match nothing created today, and the
            // chosen date is echoed back into the form.
            string fromTomorrow = await browser.Page($"/Announcement/List?byFilter=true&FromDate={tomorrow}&ToDate=");

            Assert.Contains("All " + tag, all);
            Assert.Contains("Unit " + tag, all);
            Assert.Contains($"<option value=\"{TowerA}\">Tower A</option>", all);
            Assert.Contains("Unit " + tag, unit);
            Assert.DoesNotContain("All " + tag, unit);
            Assert.DoesNotContain(tag, otherUnit);
            Assert.Contains("All " + tag, byToday);
            Assert.Contains("Unit " + tag, byToday);
            Assert.DoesNotContain(tag, fromTomorrow);
            Assert.Contains($"name=\"FromDate\" value=\"{tomorrow}\"", fromTomorrow);
        }

        [Fact]
        public async Task DownloadAnAnnouncementDocument()
        {
            HttpClient browser = await standIn.Manager();
            string title = "Download " + Guid.NewGuid().ToString("N");
            await Post(browser, title, "");
            // The document id comes from the row's download link, not from the announcement id.
            string documentId = (await browser.Page("/Announcement/List")).IdInRow(title, "/Announcement/GetDocumentById?id=");

            HttpResponseMessage file = await browser.GetAsync($"/Announcement/GetDocumentById?id={documentId}");

            // The bytes, media type and file name must all match what Post uploaded.
            Assert.Equal(Document, await file.Content.ReadAsByteArrayAsync());
            Assert.Equal("application/octet-stream", file.Content.Headers.ContentType.MediaType);
            Assert.Equal("notice.bin", file.Content.Headers.ContentDisposition.FileName);
        }

        [Fact]
        public async Task DeleteAnAnnouncementAndAgain()
        {
            HttpClient browser = await standIn.Manager();
            string title = "Delete " + Guid.NewGuid().ToString("N");
            string id = await Post(browser, title, "");

            string list = await browser.Page("/Announcement/List");

            await browser.AssertOnlyItsFormPosts($"/Announcement/DeleteAnnouncement?aId={id}");
            // Both presses use the same list page, so the second targets an id that is already
            // gone.
            string deleted = await browser.Page(await browser.Press(list, $"/Announcement/DeleteAnnouncement?aId={id}"));
            string again = await browser.Page(await browser.Press(list, $"/Announcement/DeleteAnnouncement?aId={id}"));

            Assert.Contains("Delete: Announcement deleted.", deleted);
            Assert.DoesNotContain(title, deleted);
            Assert.Contains("Invalid: (Error :404.) Announcement not found.", again);
        }

        [Fact]
        public async Task TheAddPageOfABackendThatCannotGiveTheResidenceGoesToTheList()
        {
            HttpClient browser = await standIn.Manager();

            // The GET runs inside WhileBackendIsDown. Location is read with ?. so that a response
            // without a redirect fails StartsWith instead of throwing.
            HttpResponseMessage response = await standIn.WhileBackendIsDown(() => browser.GetAsync("/Announcement/Add"));

            Assert.StartsWith("/Announcement/List?msg=Invalid&Status=", response.Headers.Location?.OriginalString);
        }
    }
}
