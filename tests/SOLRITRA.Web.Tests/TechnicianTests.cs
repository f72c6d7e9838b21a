/*
 * Covers technician records as a manager: adding one with two uploaded documents, editing its
 * priority, viewing and deleting single documents, filtering the list and downloading a stored
 * proof image. AddTechnician posts the multipart form and reads the new id back from the filtered
 * list by its job title, which is why each title gets a random suffix. Document ids are then read
 * from the edit form. The byte arrays held in fields are compared with what the server returns.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class TechnicianTests
    {
        /// <summary>
        /// Every technician here is posted with this user id, and the edit form names its
        /// technician from it.
        /// </summary>
        private const string Hafiz = "66666666-6666-6666-6666-666666666606";
        /// <summary>
        /// A plain-text byte array built from a UTF-8 literal; ViewDocument must return these
        /// licence bytes unchanged.
        /// </summary>
        private static readonly byte[] Licence = "licence text"u8.ToArray();
        private static readonly byte[] Certificate = "%PDF-1.4 certificate"u8.ToArray();
        private readonly StandIn standIn;

        public TechnicianTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Adds a technician with a licence and a certificate and returns its id.
        /// </summary>
        private static async Task<string> AddTechnician(HttpClient browser, string jobTitle, string status, string priority)
        {
            // Both files go under the same TechnicianDocs key, so the form must keep two documents
            // for one technician.
            await browser.PostFiles("/Technician/Add",
                new[] { ("TechnicianId", Guid.Empty.ToString()), ("TechnicianUserId", Hafiz), ("JobTitle", jobTitle), ("Description", "Wiring"),
                    ("TechStatus", status), ("Priorities", priority) },
                ("TechnicianDocs", "licence.txt", "text/plain", Licence), ("TechnicianDocs", "certificate.pdf", "application/pdf", Certificate));
            // The technician is looked up in the list requested with byFilter=true and no other
            // filter; IdInRow needs the job title to appear in one row only.
            return (await browser.Page("/Technician/List?byFilter=true")).IdInRow(jobTitle, "/Technician/Add?tId=");
        }

        [Fact]
        public async Task AddingATechnicianKeepsItsTwoDocumentsAndAnEditChangesItsPriority()
        {
            HttpClient browser = await standIn.Manager();
            string jobTitle = "Electrician " + Guid.NewGuid().ToString("N")[..6];

            string id = await AddTechnician(browser, jobTitle, "Active", "High");
            string form = await browser.Page($"/Technician/Add?tId={id}");
            // The edit posts no files, so the two documents shown on the form must stay while
            // Priorities changes from High to Low.
            await browser.Post("/Technician/Add", ("TechnicianId", id), ("TechnicianUserId", Hafiz), ("JobTitle", jobTitle),
                ("Description", "Wiring"), ("TechStatus", "Active"), ("Priorities", "Low"));
            string list = await browser.Page("/Technician/List?byFilter=true");

            Assert.Contains("Edit technician Hafiz Osman", form);
            Assert.Contains("<td>licence.txt</td>", form);
            Assert.Contains("<td>certificate.pdf</td>", form);
            Assert.Matches($@"<td>{jobTitle}</td>\s*<td>Wiring</td>\s*<td>Active</td>\s*<td>Low</td>", list);
        }

        [Fact]
        public async Task ADocumentIsViewedAndAnotherDeletedOnItsOwn()
        {
            HttpClient browser = await standIn.Manager();
            string id = await AddTechnician(browser, "Plumber " + Guid.NewGuid().ToString("N")[..6], "Active", "Medium");
            string form = await browser.Page($"/Technician/Add?tId={id}");
            // Each document id is taken from its own ViewDocument link, so the two ids differ and
            // the delete below targets only the certificate.
            string licence = form.IdInRow("licence.txt", "/Technician/ViewDocument?id=");
            string certificate = form.IdInRow("certificate.pdf", "/Technician/ViewDocument?id=");

            HttpResponseMessage viewed = await browser.GetAsync($"/Technician/ViewDocument?id={licence}");
            await browser.AssertOnlyItsFormPosts($"/Technician/DeleteTechnicianDocument?tdId={certificate}&tId={id}");
            // The delete is pressed on the edit form fetched earlier and also sends the technician
            // id, so the reply shows that technician's remaining documents.
            string after = await browser.Page(await browser.Press(form, $"/Technician/DeleteTechnicianDocument?tdId={certificate}&tId={id}"));

            // The viewed file must match the uploaded bytes and keep the text/plain type it was
            // sent with.
            Assert.Equal(Licence, await viewed.Content.ReadAsByteArrayAsync());
            Assert.Equal("text/plain", viewed.Content.Headers.ContentType.MediaType);
            Assert.Contains("Document deleted.", after);
            Assert.Contains("<td>licence.txt</td>", after);
            Assert.DoesNotContain("certificate.pdf", after);
        }

        [Fact]
        public async Task TheFilterKeepsTheTechniciansOfThePriorityAndStatus()
        {
            HttpClient browser = await standIn.Manager();
            string high = "Painter " + Guid.NewGuid().ToString("N")[..6], low = "Gardener " + Guid.NewGuid().ToString("N")[..6];
            await AddTechnician(browser, high, "Active", "High");
            await AddTechnician(browser, low, "Block", "Low");

            // The filter asks for High priority and Active status, which excludes the technician
            // added as Block and Low. The FromDate sent must be echoed back into the filter form.
            string page = await browser.Page($"/Technician/List?byFilter=true&FromDate=2000-01-01&ToDate=&TechnicianUserId={Guid.Empty}&Priorities=High&TechStatus=Active");

            Assert.Contains(high, page);
            Assert.DoesNotContain(low, page);
            Assert.Contains("name=\"FromDate\" value=\"2000-01-01\"", page);
        }

        [Fact]
        public async Task TheProofDownloadsByteForByte()
        {
            HttpClient browser = await standIn.Manager();
            // The technician's mobile app sends the proof image, so the data file's technician has one.
            byte[] proof = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

            HttpResponseMessage response = await browser.GetAsync("/Technician/GetDocumentById?id=bbbbbbbb-bbbb-bbbb-bbbb-bbbbbbbbbb01");

            Assert.Equal(proof, await response.Content.ReadAsByteArrayAsync());
            Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public async Task DeletingATechnicianRemovesIt()
        {
            HttpClient browser = await standIn.Manager();
            string jobTitle = "Cleaner " + Guid.NewGuid().ToString("N")[..6];
            string id = await AddTechnician(browser, jobTitle, "Active", "Low");

            string page = await browser.Page("/Technician/List?byFilter=true");

            // The page fetched before the delete carries the delete form that the press uses.
            await browser.AssertOnlyItsFormPosts($"/Technician/DeleteTechnician?tId={id}");
            string list = await browser.Page(await browser.Press(page, $"/Technician/DeleteTechnician?tId={id}"));

            Assert.Contains("Technician deleted.", list);
            // A fresh fetch of the list, not the reply, confirms the job title is gone.
            Assert.DoesNotContain(jobTitle, await browser.Page("/Technician/List?byFilter=true"));
        }
    }
}
