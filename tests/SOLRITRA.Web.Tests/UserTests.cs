/*
 * Tests user administration and account activation. Save posts the User/Add multipart form with a
 * fixed set of fields, ActivationCode pulls the code out of the last mail the StandIn fixture
 * captured for an address, and a fresh browser that is not signed in posts that code to
 * ActivateAccount. Other tests edit a user from the prefilled form, check that a manager's list is
 * limited to their residence, and delete a user through its list form. Each test uses its own
 * email, since rows and mails are found by address.
 */
using Xunit;

namespace SOLRITRA.Web.Tests
{
    [Collection("StandIn")]
    public class UserTests
    {
        private readonly StandIn standIn;

        public UserTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Posts the User/Add form, as a user or guard of the data file's residence, blank
        /// optional fields left blank.
        /// </summary>
        private static Task<HttpResponseMessage> Save(HttpClient browser, string firstName, string email, string id = "00000000-0000-0000-0000-000000000000")
        {
            (string, string)[] fields =
            {
                ("UserId", id), ("FirstName", firstName), ("LastName", "Tester"), ("Email", email), ("DOB", "1990-04-02"),
                ("Gender", "Female"), ("Nationality", "Malaysian"), ("Status", "Active"), ("NRIC", "900402-10-1234"), ("Passport", ""),
                ("PhoneNumber", "012-345 6789"), ("Occupation", ""), ("BankName", ""), ("AccountHolderName", ""), ("AccountNumber", ""),
                ("ParkingLotNo", "9"), ("ResidenceId", StandIn.ResidenceId), ("Role", "User"), ("Role", "SecurityGuard"),
                ("Terms", "true"), ("Terms", "false")
            };
            // Role appears twice, so both roles are bound and the list shows them as "User,
            // SecurityGuard". With Terms posted as true and then false, the reopened form shows
            // Terms checked.
            return browser.PostFiles("/User/Add", fields);
        }

        /// <summary>
        /// Takes the text between "activation code is " and the next full stop in the mail; for
        /// "Your activation code is 123456. Thanks" it returns "123456". It throws when the mail
        /// lacks the phrase.
        /// </summary>
        private string ActivationCode(string email)
        {
            string mail = standIn.LastMailTo(email);
            return mail.Split("activation code is ")[1].Split('.')[0];
        }

        [Fact]
        public async Task ANewUserWithTwoRolesActivatesWithTheMailedCodeAndSignsIn()
        {
            HttpClient admin = await standIn.Admin();

            string created = await admin.Page(await Save(admin, "Aisyah", "aisyah@solritra.test"));
            string list = await admin.Page("/User/List");
            // A new client without the admin's sign-in does the activation, as the new user would.
            HttpClient browser = standIn.Browser();
            string activated = await browser.Page(await browser.Post("/Authentication/ActivateAccount", ("Email", "aisyah@solritra.test"),
                ("Otp", ActivationCode("aisyah@solritra.test")), ("PasswordHash", "Aisyah#1"), ("ConfirmPasswordHash", "Aisyah#1")));

            Assert.Contains("Success: User Aisyah Tester created; the activation code was mailed.", created);
            Assert.Contains("<td>User, SecurityGuard</td><td>Pending</td>", list);
            Assert.Contains("Account activated.", activated);
            // The new password must now sign the user in through the fixture.
            await standIn.SignedIn("aisyah@solritra.test", "Aisyah#1");
        }

        [Fact]
        public async Task AWrongActivationCodeIsRefused()
        {
            HttpClient admin = await standIn.Admin();
            await Save(admin, "Farah", "farah@solritra.test");
            HttpClient browser = standIn.Browser();

            string page = await browser.Page(await browser.Post("/Authentication/ActivateAccount", ("Email", "farah@solritra.test"),
                ("Otp", "000000x"), ("PasswordHash", "Farah#1"), ("ConfirmPasswordHash", "Farah#1")));

            Assert.Contains("Invalid email or verification code.", page);
        }

        [Fact]
        public async Task AUserIsEditedFromTheirPrefilledForm()
        {
            HttpClient admin = await standIn.Admin();
            await Save(admin, "Jia Hui", "jiahui@solritra.test");
            string id = (await admin.Page("/User/List")).IdInRow("jiahui@solritra.test", "/User/Add?uId=");

            string form = await admin.Page($"/User/Add?uId={id}");
            // The second Save passes the listed id, so it updates the same user, and the changed
            // first name shows in the message.
            string list = await admin.Page(await Save(admin, "Jia Hui Lim", "jiahui@solritra.test", id));

            Assert.Contains("value=\"Jia Hui\"", form);
            Assert.Contains("<option value=\"SecurityGuard\" selected>", form);
            Assert.Contains("name=\"Terms\" value=\"true\" checked", form);
            Assert.Contains("Update: User Jia Hui Lim Tester updated.", list);
        }

        [Fact]
        public async Task AManagementAdminListsTheUsersOfTheirResidenceOnly()
        {
            string page = await (await standIn.Manager()).Page("/User/List");

            Assert.Contains("<td>priya@solritra.test</td>", page);
            // The manager's list omits the administrator account, which is not in their residence.
            Assert.DoesNotContain(standIn.AdminEmail, page);
        }

        [Fact]
        public async Task ADeletedUserLeavesTheList()
        {
            HttpClient admin = await standIn.Admin();
            await Save(admin, "Gone", "gone@solritra.test");
            string page = await admin.Page("/User/List");
            string id = page.IdInRow("gone@solritra.test", "/User/Add?uId=");

            await admin.AssertOnlyItsFormPosts($"/User/DeleteUser?id={id}");
            // Press uses the list page fetched before the delete, whose form posts to DeleteUser
            // with this id.
            string list = await admin.Page(await admin.Press(page, $"/User/DeleteUser?id={id}"));

            Assert.Contains("Delete: User deleted.", list);
            Assert.DoesNotContain("gone@solritra.test", list);
        }
    }
}
