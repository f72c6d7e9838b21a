/*
 * Drives the service-provider pages through an HTTP client that the shared StandIn fixture signs
 * in as a manager. The tests add a provider with an uploaded logo, edit it, delete it, and read
 * the resulting pages as text. Each company name gets a six-character GUID suffix, so rows left by
 * other tests in the collection never match. Ids are not known in advance: each test reads them
 * back from the list page after adding.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class ServiceProviderTests
    {
        /// <summary>
        /// These bytes are uploaded as the logo and later expected, base64-encoded, in the list
        /// row; seven bytes encode to 12 base64 characters.
        /// </summary>
        private static readonly byte[] Logo = { 0x89, (byte)'P', (byte)'N', (byte)'G', 9, 8, 7 };
        private readonly StandIn standIn;

        public ServiceProviderTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Builds the ServiceProvider/Add form fields. Only the id, name and link vary, so the id a
        /// caller passes is what separates a first post from an edit.
        /// </summary>
        private static (string, string)[] Fields(string id, string name, string link)
        {
            return new[] { ("SerProviderId", id), ("CompanyName", name), ("Description", "Aircond service"), ("PhoneNumber", "0123456789"),
                ("Link", link), ("Price", "150.5"), ("Natureofbusiness", "HVAC"), ("Status", "Active") };
        }

        [Fact]
        public async Task AProviderKeepsItsLogoThroughAnEdit()
        {
            HttpClient browser = await standIn.Manager();
            string name = "Kilat " + Guid.NewGuid().ToString("N")[..6];

            string added = await browser.Page(await browser.PostFiles("/ServiceProvider/Add", Fields(Guid.Empty.ToString(), name, ""), ("Logo", "logo.png", "image/png", Logo)));
            string id = (await browser.Page("/ServiceProvider/List")).IdInRow(name, "/ServiceProvider/Add?sId=");
            string form = await browser.Page($"/ServiceProvider/Add?sId={id}");
            // The edit sends no Logo part. The base64 assertion below therefore checks that the
            // stored logo survives an edit made without a new upload.
            string list = await browser.Page(await browser.PostFiles("/ServiceProvider/Add", Fields(id, name + " Sdn Bhd", "https://kilat.example")));
            // Singleline lets the lazy pattern span line breaks inside a row and stop at the first
            // closing tag; First throws if no row holds the name.
            string row = Regex.Matches(list, "<tr>.*?</tr>", RegexOptions.Singleline).Select(m => m.Value).First(r => r.Contains(name));

            Assert.Contains($"Service provider {name} created.", added);
            Assert.Contains($"name=\"CompanyName\" value=\"{name}\"", form);
            Assert.Contains($"<td>{name} Sdn Bhd</td>", row);
            Assert.Contains("<td>https://kilat.example</td>", row);
            Assert.Contains($"data:image;base64,{Convert.ToBase64String(Logo)}", row);
        }

        [Fact]
        public async Task DeletingAProviderRemovesIt()
        {
            HttpClient browser = await standIn.Manager();
            string name = "Bersih " + Guid.NewGuid().ToString("N")[..6];
            await browser.PostFiles("/ServiceProvider/Add", Fields(Guid.Empty.ToString(), name, "https://bersih.example"));
            string page = await browser.Page("/ServiceProvider/List");
            string id = page.IdInRow(name, "/ServiceProvider/Add?sId=");

            await browser.AssertOnlyItsFormPosts($"/ServiceProvider/DeleteServiceProvider?sId={id}");
            // Press needs the list page fetched before the delete, because the delete is made from
            // that page's form.
            string list = await browser.Page(await browser.Press(page, $"/ServiceProvider/DeleteServiceProvider?sId={id}"));

            Assert.Contains("Service provider deleted.", list);
            Assert.DoesNotContain(name, list);
        }
    }
}
