/*
 * Drives unit management end to end. NewResidence creates two active buildings and a residence
 * holding them, Generate posts unit names as the generation page's script would and follows the
 * JSON redirect, and Row picks one table row from a page. Tests then edit, sell, approve requests
 * for and delete units, reading ids from links in the listed pages. The admin client builds fresh
 * residences with distinct prefixes, while the manager client works on the seeded unit and
 * building constants, so generated rows never clash across tests.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class UnitTests
    {
        /// <summary>
        /// This seeded building id is used together with RequestedUnit, a unit that appears on the
        /// unit request page.
        /// </summary>
        private const string TowerA = "33333333-3333-3333-3333-33333333333a";
        private const string RequestedUnit = "55555555-5555-5555-5555-555555555512";

        private readonly StandIn standIn;

        public UnitTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// A new active residence with two buildings of 2 floors and 2 units a floor, prefixed
        /// prefix + "1" and prefix + "2": the residence's id and the buildings' ids.
        /// </summary>
        internal static async Task<(string Residence, string[] Buildings)> NewResidence(HttpClient browser, string prefix)
        {
            var buildings = new List<string>();
            foreach (string name in new[] { prefix + "1", prefix + "2" })
            {
                // Each building has 2 floors of 2 units, which four unit names of the form
                // prefix-floor-unit fill; Generate posts exactly those four.
                await browser.Post("/Building/Add", ("BuildingName", "Block " + name), ("BuildingPrefix", name), ("TotalFloor", "2"), ("UnitPerFloor", "2"), ("Description", ""), ("Status", "Active"));
                // The cell tags in the search text make "Block AS1" match only its own cell, not a
                // longer name that merely starts with it.
                buildings.Add((await browser.Page("/Building/List")).IdInRow($"<td>Block {name}</td>", "/Building/Add?bId="));
            }
            var fields = new List<(string, string)> { ("ResidenceName", "Residence " + prefix), ("Status", "Active"), ("Management", "22222222-2222-2222-2222-222222222222") };
            // The remaining residence fields are posted blank so the form binds without them.
            fields.AddRange(new[] { "PhoneNumber", "OfficeNumber", "EmailAddress", "Address1", "Address2", "City", "ZipCode", "Country", "Description", "SubscriptionStart", "SubscriptionEnd" }.Select(f => (f, "")));
            // Buildings repeats once per building id, which binds both buildings to the residence.
            fields.AddRange(buildings.Select(b => ("Buildings", b)));
            await browser.Post("/Residence/Add", fields.ToArray());
            // The residence id is taken from its ViewBuilding link on the unit list, and the later
            // calls need it.
            string residence = (await browser.Page("/Unit/List")).IdInRow("Residence " + prefix, "/Unit/ViewBuilding?rId=");
            return (residence, buildings.ToArray());
        }

        /// <summary>
        /// Posts the units of a building the way Unit/View's script does, and follows the
        /// redirectToUrl it gets back.
        /// </summary>
        internal static async Task<string> Generate(HttpClient browser, string residence, string building, string prefix)
        {
            // With prefix "GN1" the posted names are GN1-1-1, GN1-1-2, GN1-2-1 and GN1-2-2: one
            // per floor and unit of a 2 by 2 building.
            HttpResponseMessage reply = await browser.Post("/Unit/View", ("BuildingId", building), ("ResidenceId", residence),
                ("Units", prefix + "-1-1"), ("Units", prefix + "-1-2"), ("Units", prefix + "-2-1"), ("Units", prefix + "-2-2"));
            using JsonDocument json = JsonDocument.Parse(await reply.Content.ReadAsStringAsync());
            // GetProperty throws if the reply has no redirectToUrl, so a reply that is not this
            // JSON fails here.
            return await browser.Page(json.RootElement.GetProperty("redirectToUrl").GetString());
        }

        /// <summary>
        /// The table row of a page that holds text.
        /// </summary>
        internal static string Row(string page, string text)
        {
            // Singleline lets . cross line breaks, and the lazy .*? stops at the first closing row
            // tag, giving one row per match; First throws when no row holds the text.
            return Regex.Matches(page, "<tr>.*?</tr>", RegexOptions.Singleline).Select(m => m.Value).First(r => r.Contains(text));
        }

        [Fact]
        public async Task UnitAddLinksEachResidenceToItsUnitGeneration()
        {
            string page = await (await standIn.Admin()).Page("/Unit/Add");

            Assert.Contains($"<a href=\"/Unit/View?rId={StandIn.ResidenceId}\">", page);
        }

        [Fact]
        public async Task GeneratingTheUnitsOfBothBuildingsListsThemPerBuilding()
        {
            HttpClient browser = await standIn.Admin();
            (string residence, string[] buildings) = await NewResidence(browser, "GN");

            string form = await browser.Page($"/Unit/View?rId={residence}");
            string first = await Generate(browser, residence, buildings[0], "GN1");
            string last = await Generate(browser, residence, buildings[1], "GN2");
            string listed = await browser.Page($"/Unit/ViewBuilding?rId={residence}");
            string units = await browser.Page($"/Unit/ViewUnit?bId={buildings[0]}");

            // Before generation, the form already offers every name for both buildings as value
            // attributes.
            Assert.Contains("value=\"GN1-2-2\"", form);
            Assert.Contains("value=\"GN2-1-1\"", form);
            Assert.Contains("Success: 4 units created.", first);
            // After the first building is generated, its names leave the form while the second
            // building's names stay.
            Assert.DoesNotContain("value=\"GN1-1-1\"", first);
            Assert.Contains("value=\"GN2-1-1\"", first);
            Assert.Contains($"<a href=\"/Unit/View?rId={residence}\">", last);
            Assert.Contains("Success: 4 units created.", last);
            // The building listing must link Block GN2 to the second building's unit list.
            Assert.Equal(buildings[1], listed.IdInRow("Block GN2", "/Unit/ViewUnit?bId="));
            Assert.Contains("<td>GN1-2-2</td>", units);
            // The first building's unit list shows its own units only.
            Assert.DoesNotContain("GN2-", units);
        }

        [Fact]
        public async Task AUnitAssignedAndSoldIsAmongTheSoldUnits()
        {
            HttpClient browser = await standIn.Admin();
            (string residence, string[] buildings) = await NewResidence(browser, "AS");
            await Generate(browser, residence, buildings[0], "AS1");
            string unit = (await browser.Page($"/Unit/ViewUnit?bId={buildings[0]}")).IdInRow("AS1-1-2", "/Unit/Edit?uId=");

            string form = await browser.Page($"/Unit/Edit?uId={unit}&bId={buildings[0]}");
            // The post turns the unit from UnSold to Sold with owner details. FromRequest is
            // blank, so the reply leads back to the building's units.
            HttpResponseMessage saved = await browser.Post("/Unit/Edit", ("UnitId", unit), ("BuildingId", buildings[0]), ("FromRequest", ""), ("UnitNumber", "2"),
                ("UserId", "66666666-6666-6666-6666-666666666602"), ("IsPrimary", "true"), ("UnitRole", "Owner"), ("UnitFurnishType", "Furnished"), ("UnitType", "FreeHold"),
                ("LeaseFrom", ""), ("LeaseTo", ""), ("UnitPrice", "350000"), ("NumberOfBedRoom", "3"), ("NumberOfBathroom", "2"), ("Description", ""),
                ("UnitStatus", "Sold"), ("UnitSoldDate", "2026-12-01"));
            string units = await browser.Page(saved);
            string sold = await browser.Page("/Accounts/ViewSoldUnit");

            Assert.Contains("<h2>Edit unit AS1-1-2</h2>", form);
            Assert.Contains("<option value=\"UnSold\" selected=\"selected\">", form);
            Assert.Contains("Update: Unit AS1-1-2 updated.", units);
            Assert.Contains("<td>Sold</td>", Row(units, "AS1-1-2"));
            // A sold unit appears on Accounts/ViewSoldUnit with an Accounts/Add link carrying its
            // id.
            Assert.Equal(unit, sold.IdInRow("AS1-1-2", "/Accounts/Add?uId="));
            // Re-opening the form shows that the posted unit type was kept.
            Assert.Contains("<option value=\"FreeHold\" selected=\"selected\">", await browser.Page($"/Unit/Edit?uId={unit}&bId={buildings[0]}"));
        }

        [Fact]
        public async Task AUnitRequestApprovedThroughEditGoesToTheUnitsAccounts()
        {
            HttpClient browser = await standIn.Manager();
            string requests = await browser.Page("/Unit/UnitRequest");

            // The fromRequest=yes parameter puts a hidden FromRequest=yes field into the form, and
            // the post repeats it.
            string form = await browser.Page($"/Unit/Edit?uId={RequestedUnit}&bId={TowerA}&fromRequest=yes");
            HttpResponseMessage approved = await browser.Post("/Unit/Edit", ("UnitId", RequestedUnit), ("BuildingId", TowerA), ("FromRequest", "yes"), ("UnitNumber", "2"),
                ("UserId", "66666666-6666-6666-6666-666666666603"), ("IsPrimary", "true"), ("UnitRole", "Tenant"), ("UnitFurnishType", "SemiFurnished"), ("UnitType", "LeaseHold"),
                ("LeaseFrom", "2026-12-15"), ("LeaseTo", "2027-12-14"), ("UnitPrice", "1800"), ("NumberOfBedRoom", "2"), ("NumberOfBathroom", "1"), ("Description", ""),
                ("UnitStatus", "Sold"), ("UnitSoldDate", "2026-12-15"));

            Assert.Contains($"<a href=\"/Unit/Edit?uId={RequestedUnit}&bId={TowerA}&fromRequest=yes\">", requests);
            Assert.Contains("<input type=\"hidden\" name=\"FromRequest\" value=\"yes\" />", form);
            // The post's own reply must be the redirect to Accounts/Add for this unit, read from
            // its Location header, rather than the unit list.
            Assert.Equal($"/Accounts/Add?uId={RequestedUnit}", approved.Headers.Location.OriginalString);
            Assert.Contains($"name=\"UnitId\" value=\"{RequestedUnit}\"", await browser.Page(approved));
            // Once approved, the unit leaves the request page, and its lease start is saved on the
            // unit.
            Assert.DoesNotContain(RequestedUnit, await browser.Page("/Unit/UnitRequest"));
            Assert.Contains("value=\"2026-12-15\"", await browser.Page($"/Unit/Edit?uId={RequestedUnit}&bId={TowerA}"));
        }

        [Fact]
        public async Task EditingAMissingUnitGoesBackToTheUnitListWithTheBackendsMessage()
        {
            // A random GUID names no unit, so the edit falls back to the unit list page with the
            // message.
            string page = await (await standIn.Admin()).Page($"/Unit/Edit?uId={Guid.NewGuid()}&bId={TowerA}");

            Assert.Contains("Invalid: Unit not found.", page);
            Assert.Contains("<h2>Units</h2>", page);
        }

        [Fact]
        public async Task DeletingAUnitRemovesItFromItsBuilding()
        {
            HttpClient browser = await standIn.Admin();
            (string residence, string[] buildings) = await NewResidence(browser, "DU");
            await Generate(browser, residence, buildings[0], "DU1");
            string units = await browser.Page($"/Unit/ViewUnit?bId={buildings[0]}");
            string unit = units.IdInRow("DU1-2-1", "/Unit/DeleteUnit?uId=");

            await browser.AssertOnlyItsFormPosts($"/Unit/DeleteUnit?uId={unit}&bId={buildings[0]}");
            // The delete is pressed on the earlier unit list, whose delete form holds both the
            // unit and building ids.
            string page = await browser.Page(await browser.Press(units, $"/Unit/DeleteUnit?uId={unit}&bId={buildings[0]}"));

            Assert.Contains("Delete: Unit deleted.", page);
            Assert.DoesNotContain("DU1-2-1", page);
            Assert.Contains("DU1-2-2", page);
        }

        [Fact]
        public async Task DeletingAllUnitsOfABuildingLeavesTheOtherBuildingsUnits()
        {
            HttpClient browser = await standIn.Admin();
            (string residence, string[] buildings) = await NewResidence(browser, "DA");
            await Generate(browser, residence, buildings[0], "DA1");
            await Generate(browser, residence, buildings[1], "DA2");

            // The same delete is posted twice. The first removes all four units of the first
            // building; the second finds none and shows the 404 message.
            string page = await browser.Page(await browser.Post("/Unit/DeleteAllUnit", ("bId", buildings[0]), ("rId", residence)));
            string again = await browser.Page(await browser.Post("/Unit/DeleteAllUnit", ("bId", buildings[0]), ("rId", residence)));

            Assert.Contains("Delete: 4 units deleted.", page);
            // The building rows show No for the emptied building and Yes for the one that still
            // has units.
            Assert.Contains("<td>No</td>", Row(page, "Block DA1"));
            Assert.Contains("<td>Yes</td>", Row(page, "Block DA2"));
            Assert.Contains("Invalid: (Error :404.) Units of the building not found.", again);
            Assert.Contains("DA2-1-1", await browser.Page($"/Unit/ViewUnit?bId={buildings[1]}"));
        }
    }
}
