/*
 * Adds, edits, downloads and deletes documents and banners through a manager's HTTP client from
 * the shared StandIn fixture. Each item is created with one attached file through the Add helper,
 * and its id is then read from the list row that holds its unique title. The tests check the toast
 * messages, the list cells, that an edit posted without files keeps the earlier file, and that a
 * download returns the exact bytes, type and file name that were uploaded.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class DocBannerTests
    {
        /// <summary>
        /// Sent as the attached file's body and compared byte for byte on download.
        /// </summary>
        private static readonly byte[] Rules = { 37, 80, 68, 70, 0, 200 };

        private readonly StandIn standIn;

        public DocBannerTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Adds a document or banner with one file and returns the page it lands on.
        /// </summary>
        private static async Task<string> Add(HttpClient browser, string title, string type)
        {
            // The empty-GUID DocBannerId makes this a create; the type decides whether the toast
            // names a document or a banner.
            return await browser.Page(await browser.PostFiles("/DocBanner/Add",
                new[] { ("DocBannerId", Guid.Empty.ToString()), ("Title", title), ("Description", "For residents"), ("DocBannerType", type) },
                ("DocBannerDocs", "rules.pdf", "application/pdf", Rules)));
        }

        [Fact]
        public async Task AddADocumentAndABannerAndListThem()
        {
            HttpClient browser = await standIn.Manager();
            string tag = Guid.NewGuid().ToString("N");

            string added = await Add(browser, "Rules " + tag, "Document");
            await Add(browser, "Banner " + tag, "Banner");
            string list = await browser.Page("/DocBanner/List");

            Assert.Contains($"Success: Document Rules {tag} created.", added);
            // In the interpolated pattern, {{36}} becomes {36}, matching a 36-character GUID in
            // the download link; \\? escapes the query mark.
            Assert.Matches($"<td>Rules {tag}</td>\\s*<td>For residents</td>\\s*<td>Document</td>\\s*<td>\\s*<a href=\"/DocBanner/GetDocumentById\\?id=[0-9a-f-]{{36}}\">rules.pdf</a>", list);
            Assert.Matches($"<td>Banner {tag}</td>\\s*<td>For residents</td>\\s*<td>Banner</td>", list);
        }

        [Fact]
        public async Task EditABannerKeepsItsFiles()
        {
            HttpClient browser = await standIn.Manager();
            string title = "Edit " + Guid.NewGuid().ToString("N");
            await Add(browser, title, "Banner");
            string id = (await browser.Page("/DocBanner/List")).IdInRow(title, "/DocBanner/Add?dbId=");

            string form = await browser.Page($"/DocBanner/Add?dbId={id}");
            // The edit posts no file, and the type changes from Banner to Document.
            string list = await browser.Page(await browser.Post("/DocBanner/Add", ("DocBannerId", id), ("Title", title + " 2"), ("Description", ""), ("DocBannerType", "Document")));

            Assert.Contains("<option value=\"Banner\" selected=\"selected\">", form);
            // The toast follows the new type and title.
            Assert.Contains($"Update: Document {title} 2 updated.", list);
            // rules.pdf still being linked shows that an edit without files keeps the files
            // already stored.
            Assert.Matches($"<td>{title} 2</td>\\s*<td></td>\\s*<td>Document</td>\\s*<td>\\s*<a [^>]*>rules.pdf</a>", list);
        }

        [Fact]
        public async Task DownloadAFile()
        {
            HttpClient browser = await standIn.Manager();
            string title = "Download " + Guid.NewGuid().ToString("N");
            await Add(browser, title, "Document");
            string fileId = (await browser.Page("/DocBanner/List")).IdInRow(title, "/DocBanner/GetDocumentById?id=");

            HttpResponseMessage file = await browser.GetAsync($"/DocBanner/GetDocumentById?id={fileId}");
            // A random GUID matches no file, so the page shows the not-found message.
            string missing = await browser.Page($"/DocBanner/GetDocumentById?id={Guid.NewGuid()}");

            Assert.Equal(Rules, await file.Content.ReadAsByteArrayAsync());
            Assert.Equal("application/pdf", file.Content.Headers.ContentType.MediaType);
            // The name sent at upload comes back in the Content-Disposition header.
            Assert.Equal("rules.pdf", file.Content.Headers.ContentDisposition.FileName);
            Assert.Contains("Invalid: File not found.", missing);
        }

        [Fact]
        public async Task DeleteADocument()
        {
            HttpClient browser = await standIn.Manager();
            string title = "Delete " + Guid.NewGuid().ToString("N");
            await Add(browser, title, "Document");
            string list = await browser.Page("/DocBanner/List");
            string id = list.IdInRow(title, "/DocBanner/Add?dbId=");

            await browser.AssertOnlyItsFormPosts($"/DocBanner/DeleteDocBanner?dbId={id}");
            // The page after deleting is the list itself, so the title's absence shows the row is
            // gone.
            string deleted = await browser.Page(await browser.Press(list, $"/DocBanner/DeleteDocBanner?dbId={id}"));

            Assert.Contains("Delete: Document or banner deleted.", deleted);
            Assert.DoesNotContain(title, deleted);
        }
    }
}
