/*
 * Drives the accounts pages over HTTP as admin or manager, adding fees to one sold unit and
 * checking the HTML and redirects that come back. Each test first creates its own fees through
 * AddFee or a direct form post. It then finds a fee's id in the returned page by its title and the
 * delete link prefix, and uses that id for the edit, status, verify or delete posts. Titles end
 * with a short per-test suffix such as AF or EF because all tests write into the same StandIn
 * data, so a lookup by title must not match another test's fee.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    /// <summary>
    /// xUnit runs every class in the StandIn collection one after another and hands each one the
    /// same StandIn instance, so fees added here stay visible to later tests.
    /// </summary>
    [Collection("StandIn")]
    public class AccountsTests
    {
        /// <summary>
        /// Every fee in this file is booked against this unit id, and the first test expects the
        /// add form to be prefilled with it afterwards.
        /// </summary>
        private const string SoldUnit = "55555555-5555-5555-5555-555555555521";

        private readonly StandIn standIn;

        public AccountsTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Adds a fee to the sold unit through Accounts/Add's form, leaving the optional fields
        /// blank, and returns the unit's accounts page.
        /// </summary>
        private static async Task<string> AddFee(HttpClient browser, string title, string bill)
        {
            // The amount is always 120.5 and the status NotPaid, and no file is attached. The
            // first test reads the returned page as the accounts list carrying the status message,
            // with the new fee in it.
            return await browser.Page(await browser.PostFiles("/Accounts/Add", new[] {
                ("AccountsId", Guid.Empty.ToString()), ("UnitId", SoldUnit), ("FeeTitle", title), ("Fees", "120.5"), ("Description", ""),
                ("Repeat", ""), ("SendDate", ""), ("PaymentFor", bill), ("PaymentStatus", "NotPaid") }));
        }

        [Fact]
        public async Task FeesAreAddedToAUnitWithOrWithoutTheOptionalFields()
        {
            HttpClient browser = await standIn.Admin();

            // Fills every optional field, including Repeat, SendDate and a four-byte PaymentProof
            // file, so this fully filled post can be checked next to the bare one made by AddFee.
            HttpResponseMessage full = await browser.PostFiles("/Accounts/Add", new[] {
                ("AccountsId", Guid.Empty.ToString()), ("UnitId", SoldUnit), ("FeeTitle", "Move-in fee AF"), ("Fees", "300"), ("Description", "Keys and access cards"),
                ("Repeat", "1"), ("SendDate", "5"), ("PaymentFor", "MoveIn"), ("PaymentStatus", "NotPaid") }, ("PaymentProof", "slip.png", "image/png", new byte[] { 137, 80, 78, 71 }));
            // The page after the second fee already holds both fees, so both rows are checked from
            // this one page.
            string page = await AddFee(browser, "Parking fee AF", "Maintenance");

            // The redirect back to the add form carries the status text URL-encoded, with %20 for
            // each space, and the unit id as uId.
            Assert.Equal($"/Accounts/Add?msg=Success&Status=Fee%20Move-in%20fee%20AF%20added.&uId={SoldUnit}", full.Headers.Location.OriginalString);
            Assert.Contains("Success: Fee Parking fee AF added.", page);
            Assert.Contains("<td>Keys and access cards</td>", UnitTests.Row(page, "Move-in fee AF"));
            Assert.Contains("<td>Maintenance</td>", UnitTests.Row(page, "Parking fee AF"));
            // Only the part after the Add a fee heading is searched, so the match has to come from
            // the add form being prefilled with the unit.
            Assert.Contains($"name=\"UnitId\" value=\"{SoldUnit}\"", page.Split("<h3>Add a fee</h3>")[1]);
        }

        [Fact]
        public async Task EditingAFeeChangesItsTitleAmountAndPayment()
        {
            HttpClient browser = await standIn.Admin();
            // The id is taken from the fee row's delete link.
            string fee = (await AddFee(browser, "Water bill EF", "Maintenance")).IdInRow("Water bill EF", "/Accounts/DeleteAccounts?aId=");

            // Posting an existing AccountsId to the same Add endpoint updates that fee. PaymentFor
            // is left out of this post, and the last assert requires the stored Maintenance bill
            // to survive.
            string list = await browser.Page(await browser.Post("/Accounts/Add", ("AccountsId", fee), ("UnitId", SoldUnit), ("FeeTitle", "Water bill EF2"),
                ("Fees", "99"), ("Description", ""), ("PaymentStatus", "Refunded")));

            Assert.Contains("Update: Fee Water bill EF2 updated.", list);
            Assert.Contains("<td>99</td>", UnitTests.Row(list, "Water bill EF2"));
            Assert.Contains("<td>Refunded</td>", UnitTests.Row(list, "Water bill EF2"));
            Assert.Contains("<td>Maintenance</td>", UnitTests.Row(list, "Water bill EF2"));
        }

        [Fact]
        public async Task MarkingAFeePaidAsksTheAdministratorToVerifyIt()
        {
            HttpClient browser = await standIn.Manager();
            string fee = (await AddFee(browser, "Gym fee MP", "FacilityUsageFees")).IdInRow("Gym fee MP", "/Accounts/DeleteAccounts?aId=");

            // Only the fee and unit ids are posted, yet the row must then show both Paid and
            // PaymentRequested, so one call sets two columns.
            string page = await browser.Page(await browser.Post("/Accounts/Updatestatus", ("AccountsId", fee), ("UnitId", SoldUnit)));

            Assert.Contains("Update: Fee Gym fee MP marked paid.", page);
            Assert.Contains("<td>Paid</td>", UnitTests.Row(page, "Gym fee MP"));
            Assert.Contains("<td>PaymentRequested</td>", UnitTests.Row(page, "Gym fee MP"));
        }

        [Fact]
        public async Task TheAdministratorVerifiesAPaymentOnTheResidenceAccounts()
        {
            HttpClient browser = await standIn.Manager();
            string fee = (await AddFee(browser, "Hall deposit AV", "FacilityDepositFees")).IdInRow("Hall deposit AV", "/Accounts/DeleteAccounts?aId=");

            // Read before the verify post, so the first assert shows that an unverified fee
            // already offers the VerifiedAdminStatus select in its AccountList row.
            string before = await browser.Page("/Accounts/AccountList");
            string page = await browser.Page(await browser.Post("/Accounts/AdminUpdatestatus", ("AccountsId", fee), ("UnitId", SoldUnit), ("VerifiedAdminStatus", "PaymentVerified")));

            Assert.Contains("name=\"VerifiedAdminStatus\"", UnitTests.Row(before, "Hall deposit AV"));
            Assert.Contains("Update: Fee Hall deposit AV: PaymentVerified.", page);
            // After the post, PaymentVerified is the selected option in that fee's row.
            Assert.Contains("<option value=\"PaymentVerified\" selected=\"selected\">", UnitTests.Row(page, "Hall deposit AV"));
        }

        [Fact]
        public async Task AccountsAreFilteredByDateBillAndPaymentStatus()
        {
            HttpClient browser = await standIn.Admin();
            await AddFee(browser, "Lift repair FI", "Renovation");
            await AddFee(browser, "Service charge FI", "Maintenance");
            // Both dates use the yyyy-MM-dd form that the filter query takes and that the FromDate
            // input echoes back.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            string tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");

            // Nill in PaymentFor or PaymentStatus leaves that field out of the filter. An empty
            // FromDate or ToDate leaves that bound open, which is why the bill and payment queries
            // still find fees added today.
            string byToday = await browser.Page($"/Accounts/List?byFilter=true&FromDate={today}&ToDate={today}&PaymentFor=Nill&PaymentStatus=Nill");
            string byTomorrow = await browser.Page($"/Accounts/List?byFilter=true&FromDate={tomorrow}&ToDate=&PaymentFor=Nill&PaymentStatus=Nill");
            string byBill = await browser.Page("/Accounts/List?byFilter=true&FromDate=&ToDate=&PaymentFor=Renovation&PaymentStatus=Nill");
            string byPayment = await browser.Page("/Accounts/List?byFilter=true&FromDate=&ToDate=&PaymentFor=Nill&PaymentStatus=Paid");

            Assert.Contains("Lift repair FI", byToday);
            Assert.Contains("Service charge FI", byToday);
            // FI</td> matches the end of the title cell of either fee in this test, so one check
            // covers both.
            Assert.DoesNotContain("FI</td>", byTomorrow);
            Assert.Contains($"name=\"FromDate\" value=\"{tomorrow}\"", byTomorrow);
            Assert.Contains("Lift repair FI", byBill);
            Assert.DoesNotContain("Service charge FI", byBill);
            Assert.Contains("<option value=\"Renovation\" selected=\"selected\">", byBill);
            // Both fees were added as NotPaid, so a Paid filter must drop them.
            Assert.DoesNotContain("FI</td>", byPayment);
        }

        [Fact]
        public async Task DeletingAFeeRemovesItOnce()
        {
            HttpClient browser = await standIn.Admin();
            string fees = await AddFee(browser, "Pest control DF", "Maintenance");
            string fee = fees.IdInRow("Pest control DF", "/Accounts/DeleteAccounts?aId=");

            await browser.AssertOnlyItsFormPosts($"/Accounts/DeleteAccounts?aId={fee}");
            // Both presses reuse the original fees page, so the second targets a fee the first has
            // already removed.
            string page = await browser.Page(await browser.Press(fees, $"/Accounts/DeleteAccounts?aId={fee}"));
            string again = await browser.Page(await browser.Press(fees, $"/Accounts/DeleteAccounts?aId={fee}"));

            Assert.Contains("Delete: Fee deleted.", page);
            Assert.DoesNotContain("Pest control DF", page);
            // The second delete lands on a page that shows a 404 message; it does not fail the
            // request.
            Assert.Contains("Invalid: (Error :404.) Fee not found.", again);
        }
    }
}
