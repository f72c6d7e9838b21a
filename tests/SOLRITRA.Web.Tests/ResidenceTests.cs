/*
 * Tests the residence pages as admin or manager through the shared StandIn fixture. Creating a
 * residence needs buildings, facilities and a management company first: ResidenceFields makes them
 * through the other test classes' Create helpers, reads their ids back from their lists, and
 * builds the residence form from those ids. CreateResidence posts that form with one document and
 * returns the residence list for the test to check. Other tests cover per-role listing,
 * downloading a document, the QR code page, deletion, the parking list and a missing document.
 */
using System.Text;
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class ResidenceTests
    {
        private readonly StandIn standIn;

        public ResidenceTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Creates two buildings, two facilities, a management company and, using them, a
        /// residence with a document; returns the residence list.
        /// </summary>
        private static async Task<string> CreateResidence(HttpClient browser, string name, byte[] document)
        {
            // Convenience overload: it builds the form fields and then posts them with the
            // document.
            return await CreateResidence(browser, await ResidenceFields(browser, name), document);
        }

        private static async Task<string> CreateResidence(HttpClient browser, (string Name, string Value)[] fields, byte[] document)
        {
            string created = await browser.Page(await browser.PostFiles("/Residence/Add", fields, ("ResidenceDocs", "plan.pdf", "application/pdf", document)));
            // fields[1] is ResidenceName, so the toast must name the residence just posted.
            Assert.Contains($"Success: Residence {fields[1].Value} created.", created);
            return await browser.Page("/Residence/List");
        }

        /// <summary>
        /// Creates two buildings, two facilities and a management company and returns a new
        /// residence's form fields using them.
        /// </summary>
        private static async Task<(string Name, string Value)[]> ResidenceFields(HttpClient browser, string name)
        {
            // The related records are named after the residence, so each test's distinct name
            // keeps its lookups separate.
            await BuildingTests.Create(browser, $"{name} North");
            await BuildingTests.Create(browser, $"{name} South");
            await FacilityTests.Create(browser, $"{name} Pool");
            await FacilityTests.Create(browser, $"{name} Gym");
            await ManagementTests.Create(browser, $"{name} Managers", new byte[] { 7 });
            string buildings = await browser.Page("/Building/List");
            string facilities = await browser.Page("/Facility/List");
            string management = (await browser.Page("/Management/List")).IdInRow($"{name} Managers", "/Management/Add?mId=");
            // Buildings and Facilities each appear twice, so both chosen ids are posted under the
            // same form key.
            return new (string, string)[]
            {
                ("ResidenceId", Guid.Empty.ToString()), ("ResidenceName", name), ("ResidenceType", "Residential"), ("PhoneNumber", "03-1"),
                ("OfficeNumber", ""), ("EmailAddress", "office@residence.test"), ("Address1", "3 Jalan Mawar"), ("Address2", ""),
                ("City", "Ipoh"), ("State", "Perak"), ("ZipCode", "30000"), ("Country", "Malaysia"), ("Description", ""),
                ("Status", "Active"), ("Price", "950.5"), ("SubscriptionStart", "2026-01-01"), ("SubscriptionEnd", "2026-12-31"),
                ("Parkingcount", "3"), ("Residencecount", "8"), ("Management", management),
                ("Buildings", buildings.IdInRow($"{name} North", "/Building/Add?bId=")), ("Buildings", buildings.IdInRow($"{name} South", "/Building/Add?bId=")),
                ("Facilities", facilities.IdInRow($"{name} Pool", "/Facility/Add?fId=")), ("Facilities", facilities.IdInRow($"{name} Gym", "/Facility/Add?fId="))
            };
        }

        [Fact]
        public async Task AResidenceIsCreatedWithItsBuildingsFacilitiesManagementAndDocumentThenEdited()
        {
            HttpClient browser = await standIn.Admin();
            (string Name, string Value)[] fields = await ResidenceFields(browser, "Taman Mawar");
            string list = await CreateResidence(browser, fields, Encoding.UTF8.GetBytes("plan"));
            string id = list.IdInRow("Taman Mawar", "/Residence/Add?resId=");

            string form = await browser.Page($"/Residence/Add?resId={id}");
            // fields[0] is ResidenceId; setting it turns the repost into an update. fields[8] is
            // City.
            fields[0].Value = id;
            fields[8].Value = "Seremban";
            // No file is passed, so the edit posts the fields alone.
            string edited = await browser.Page(await browser.PostFiles("/Residence/Add", fields));

            Assert.Contains("<td>Taman Mawar North, Taman Mawar South</td>", list);
            Assert.Contains("<td>Taman Mawar Pool, Taman Mawar Gym</td>", list);
            Assert.Contains("<td>Taman Mawar Managers</td>", list);
            Assert.Contains("value=\"Taman Mawar\"", form);
            Assert.Contains("selected=\"selected\">Taman Mawar South</option>", form);
            Assert.Contains("Update: Residence Taman Mawar updated.", edited);
            // The updated city must appear right after the name and type cells.
            Assert.Contains("<td>Taman Mawar</td><td>Residential</td><td>Seremban</td>", edited);
        }

        [Fact]
        public async Task AManagementAdminListsTheirOwnResidenceOnly()
        {
            string admin = await CreateResidence(await standIn.Admin(), "Taman Teratai", new byte[] { 2 });
            string manager = await (await standIn.Manager()).Page("/Residence/List");

            Assert.Contains("<td>Taman Teratai</td>", admin);
            Assert.Contains("<td>Seri Harmoni Residence</td>", manager);
            // Split gives one more piece than there are edit links, so exactly one link yields two
            // pieces and a count of 1.
            Assert.Equal(1, manager.Split("/Residence/Add?resId=").Length - 1);
        }

        [Fact]
        public async Task AResidenceDocumentDownloadsByteForByte()
        {
            HttpClient browser = await standIn.Admin();
            byte[] document = { 37, 80, 68, 70, 0, 255 };
            // The download-link prefix returns the document's id rather than the residence's.
            string id = (await CreateResidence(browser, "Taman Kekwa", document)).IdInRow("Taman Kekwa", "/Residence/GetDocumentById?id=");

            HttpResponseMessage download = await browser.GetAsync($"/Residence/GetDocumentById?id={id}");

            Assert.Equal(document, await download.Content.ReadAsByteArrayAsync());
            Assert.Equal("application/pdf", download.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public async Task TheQrCodePageShowsAPng()
        {
            HttpClient browser = await standIn.Admin();

            string page = await browser.Page($"/Residence/GetQrcodeById?id={StandIn.ResidenceId}");
            // Takes the base64 text between the data-URI prefix and the next double quote.
            string image = page.Split("<img src=\"data:image/png;base64,")[1].Split('"')[0];

            Assert.Contains("<h2>Seri Harmoni Residence</h2>", page);
            // Only the first four decoded bytes are compared with a fixed sequence.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, Convert.FromBase64String(image)[..4]);
        }

        [Fact]
        public async Task ADeletedResidenceLeavesTheList()
        {
            HttpClient browser = await standIn.Admin();
            string page = await CreateResidence(browser, "Taman Orkid", new byte[] { 1 });
            string id = page.IdInRow("Taman Orkid", "/Residence/Add?resId=");

            await browser.AssertOnlyItsFormPosts($"/Residence/DeleteResidence?resId={id}");
            string list = await browser.Page(await browser.Press(page, $"/Residence/DeleteResidence?resId={id}"));

            Assert.Contains("Delete: Residence deleted.", list);
            Assert.DoesNotContain("<td>Taman Orkid</td>", list);
        }

        [Fact]
        public async Task TheParkingListShowsWhoHoldsEachLot()
        {
            string page = await (await standIn.Manager()).Page("/Residence/ParkingList");

            // Lot 2 is held by a seeded resident, while lot 1's holder cell is empty.
            Assert.Contains("<tr><td>2</td><td>Ahmad Rahman</td></tr>", page);
            Assert.Contains("<tr><td>1</td><td></td></tr>", page);
        }

        [Fact]
        public async Task AMissingDocumentReportsItsErrorOnTheList()
        {
            // A random GUID matches no document, so the page shows the not-found message.
            string page = await (await standIn.Admin()).Page($"/Residence/GetDocumentById?id={Guid.NewGuid()}");

            Assert.Contains("Invalid: Document not found.", page);
        }
    }
}
