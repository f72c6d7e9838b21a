/*
 * Covers checkpoints and the patrol log as manager: adding and editing checkpoints, showing a
 * checkpoint's QR code, filtering visits by guard, downloading a visit's proof and deleting.
 * Titles get six characters of a new Guid so that rows stay distinct in the shared StandIn data.
 * Some tests read seeded records by fixed ids, and one compares a download with the bytes it reads
 * straight from StandIn.Store.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class CheckpointTests
    {
        private const string Empty = "00000000-0000-0000-0000-000000000000";
        private readonly StandIn standIn;

        public CheckpointTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        private static async Task<string> AddCheckpoint(HttpClient browser, string title, string description)
        {
            // NumberOfCheckpoint is fixed at 2 and the post's result is not checked; the id is
            // read back from the edit link in the list row.
            await browser.PostFiles("/Checkpoint/Add", new[] { ("CheckpointId", Empty), ("Title", title), ("Description", description),
                ("Status", "Active"), ("NumberOfCheckpoint", "2") });
            return (await browser.Page("/Checkpoint/List")).IdInRow(title, "/Checkpoint/Add?cId=");
        }

        [Fact]
        public async Task TwoCheckpointsAreListedOneWithNoDescription()
        {
            HttpClient browser = await standIn.Manager();
            string roof = "Roof " + Guid.NewGuid().ToString("N")[..6], pump = "Pump " + Guid.NewGuid().ToString("N")[..6];

            string added = await browser.Page(await browser.PostFiles("/Checkpoint/Add", new[] { ("CheckpointId", Empty), ("Title", roof),
                ("Description", "Level 20"), ("Status", "Active"), ("NumberOfCheckpoint", "2") }));
            await AddCheckpoint(browser, pump, "");
            string list = await browser.Page("/Checkpoint/List");

            Assert.Contains($"Checkpoint {roof} created.", added);
            // The cells follow in order: title, description, count, status.
            Assert.Matches($@"<td>{roof}</td>\s*<td>Level 20</td>\s*<td>2</td>\s*<td>Active</td>", list);
            // An empty description renders as an empty cell right after the title.
            Assert.Matches($@"<td>{pump}</td>\s*<td></td>", list);
        }

        [Fact]
        public async Task AnEditKeepsTheCount()
        {
            HttpClient browser = await standIn.Manager();
            string title = "Lobby " + Guid.NewGuid().ToString("N")[..6];
            string id = await AddCheckpoint(browser, title, "Ground");

            string form = await browser.Page($"/Checkpoint/Add?cId={id}");
            // The edit post leaves out NumberOfCheckpoint, yet the row must still show 2.
            string list = await browser.Page(await browser.PostFiles("/Checkpoint/Add", new[] { ("CheckpointId", id), ("Title", title),
                ("Description", "Ground floor"), ("Status", "Block") }));

            // The form is read before the edit, so it still holds the first description.
            Assert.Contains("name=\"Description\" value=\"Ground\"", form);
            Assert.Contains($"Checkpoint {title} updated.", list);
            Assert.Matches($@"<td>{title}</td>\s*<td>Ground floor</td>\s*<td>2</td>\s*<td>Block</td>", list);
        }

        [Fact]
        public async Task TheQrCodePageShowsAPng()
        {
            HttpClient browser = await standIn.Manager();

            string page = await browser.Page("/Checkpoint/GetQrcodeById?id=99999999-9999-9999-9999-999999999901");
            // The image is embedded as a base64 data URI, and the captured group is decoded to raw
            // bytes.
            byte[] png = Convert.FromBase64String(Regex.Match(page, "src=\"data:image/png;base64,([^\"]+)\"").Groups[1].Value);

            Assert.Contains("QR code of Main Gate", page);
            // The first four bytes must equal the signature spelled out in the assertion.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
        }

        [Fact]
        public async Task ThePatrolLogFilteredByAGuardShowsOnlyTheirVisits()
        {
            HttpClient browser = await standIn.Manager();

            // An early FromDate with an empty ToDate takes dates out of play, so it is the guard
            // filter that decides which seeded visits remain.
            string page = await browser.Page($"/Checkpoint/CheckList?byFilter=true&FromDate=2000-01-01&ToDate=&GuardUserId=66666666-6666-6666-6666-666666666605&CheckpointId={Empty}");

            // Visit 03 must be listed with the guard's name, and visit 01 must not appear.
            Assert.Contains("/Checkpoint/GetDocumentById?id=aaaaaaaa-aaaa-aaaa-aaaa-aaaaaaaaaa03", page);
            Assert.Contains("<td>Lee Wong</td>", page);
            Assert.DoesNotContain("aaaaaaaa-aaaa-aaaa-aaaa-aaaaaaaaaa01", page);
            Assert.Contains("name=\"FromDate\" value=\"2000-01-01\"", page);
        }

        [Fact]
        public async Task AVisitsProofDownloadsByteForByte()
        {
            HttpClient browser = await standIn.Manager();

            HttpResponseMessage response = await browser.GetAsync("/Checkpoint/GetDocumentById?id=aaaaaaaa-aaaa-aaaa-aaaa-aaaaaaaaaa02");

            // The expected bytes come from the stored record itself, so the test needs no copy of
            // the seeded proof.
            Assert.Equal(standIn.Store.CheckpointVisits.Find("aaaaaaaa-aaaa-aaaa-aaaa-aaaaaaaaaa02").Proof.ToByteArray(), await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task TheProofOfAMissingVisitLeadsBackToThePatrolLog()
        {
            HttpClient browser = await standIn.Manager();

            // A freshly generated Guid matches no visit.
            HttpResponseMessage response = await browser.GetAsync($"/Checkpoint/GetDocumentById?id={Guid.NewGuid()}");

            Assert.StartsWith("/Checkpoint/CheckList", response.Headers.Location.OriginalString);
            // The page the redirect leads to shows the not-found message.
            Assert.Contains("Checkpoint visit not found.", await browser.Page(response));
        }

        [Fact]
        public async Task DeletingACheckpointRemovesIt()
        {
            HttpClient browser = await standIn.Manager();
            string title = "Store " + Guid.NewGuid().ToString("N")[..6];
            string id = await AddCheckpoint(browser, title, "Basement 2");

            string page = await browser.Page("/Checkpoint/List");

            await browser.AssertOnlyItsFormPosts($"/Checkpoint/DeleteCheckpoint?cId={id}");
            // The delete is pressed from the list page fetched just before it.
            string list = await browser.Page(await browser.Press(page, $"/Checkpoint/DeleteCheckpoint?cId={id}"));

            Assert.Contains("Checkpoint deleted.", list);
            Assert.DoesNotContain(title, list);
        }
    }
}
