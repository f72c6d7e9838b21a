/*
 * Renders the user form for both adding and editing: every field is filled from the model, or from
 * a blank UserVM when there is none, and the whole form posts as multipart to /User/Add. Each
 * select option goes through WriteOption, which marks the option matching the model as selected
 * and lets a callback write the option's text. The Status select appears only for a user that
 * already has an id. Residences come from ViewBag.residenceList, and without that list only the
 * placeholder option is shown.
 */
#pragma warning disable 1591
using Microsoft.AspNetCore.Razor.Hosting;

[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_User_Add), "mvc.1.0.view", "/Views/User/Add.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    using SOLRITRA.Utility.Models;
    using SOLRITRA.Web;

    // The rest of the compiled view /Views/User/Add.cshtml: the user form that POST /User/Add
    // binds, its options written by the Write*Option methods of the other part.
    internal sealed partial class Views_User_Add
    {
        public override async Task ExecuteAsync()
        {
            ViewData["Title"] = "User";
            // With no model, every field renders empty and no role is preselected, because Role is
            // null and the ?. checks below come out false.
            UserVM user = Model ?? new UserVM();
            WriteLiteral("<h2>User</h2>\n<form method=\"post\" action=\"/User/Add\" enctype=\"multipart/form-data\">\n<input type=\"hidden\" name=\"UserId\" value=\"");
            // Write HTML-encodes the value. A new user posts Guid.Empty back here.
            Write(user.UserId);
            WriteLiteral("\" />\n");
            WriteInput("FirstName", "First name", user.FirstName);
            WriteInput("LastName", "Last name", user.LastName);
            WriteInput("Email", "Email", user.Email);
            // DOB is a plain string, so the date input shows it only when it is in the yyyy-MM-dd
            // form that HTML date inputs take.
            WriteInput("DOB", "Date of birth", user.DOB, "date");

            WriteLiteral("<label>Gender <select name=\"Gender\">");
            // Option values are enum member names, which MVC binds back to the enum by name. The
            // empty first option stands for no choice.
            await WriteOption("", user.Gender == GenderModel.Gnull, WriteSelectGenderOption);
            await WriteOption(nameof(GenderModel.Male), user.Gender == GenderModel.Male, WriteMaleOption);
            await WriteOption(nameof(GenderModel.Female), user.Gender == GenderModel.Female, WriteFemaleOption);
            await WriteOption(nameof(GenderModel.NotMentioned), user.Gender == GenderModel.NotMentioned, WriteOthersOption);
            WriteLiteral("</select></label><br />\n");

            WriteLiteral("<label>Nationality <select name=\"Nationality\">");
            await WriteOption("", user.Nationality == NationalityModel.Nnull, WriteSelectNationalityOption);
            await WriteOption(nameof(NationalityModel.Malaysian), user.Nationality == NationalityModel.Malaysian, WriteMalaysianOption);
            await WriteOption(nameof(NationalityModel.NonMalaysian), user.Nationality == NationalityModel.NonMalaysian, WriteNonMalaysianOption);
            WriteLiteral("</select></label><br />\n");

            // For a new user no Status field is posted, so UserVM.Status binds to its enum
            // default.
            if (user.UserId != Guid.Empty)
            {
                WriteLiteral("<label>Status <select name=\"Status\">");
                await WriteOption(nameof(StatusModel.Active), user.Status == StatusModel.Active, WriteActiveStatusOption);
                await WriteOption(nameof(StatusModel.Suspended), user.Status == StatusModel.Suspended, WriteSuspendedStatusOption);
                WriteLiteral("</select></label><br />\n");
            }

            WriteInput("NRIC", "NRIC", user.NRIC);
            WriteInput("Passport", "Passport", user.Passport);
            WriteInput("PhoneNumber", "Phone number", user.PhoneNumber);
            WriteInput("Occupation", "Occupation", user.Occupation);
            WriteInput("BankName", "Bank name", user.BankName);
            WriteInput("AccountHolderName", "Account holder name", user.AccountHolderName);
            WriteInput("AccountNumber", "Account number", user.AccountNumber);
            WriteInput("ParkingLotNo", "Parking lot", user.ParkingLotNo);

            WriteLiteral("<label>Residence <select name=\"ResidenceId\">");
            await WriteOption(Guid.Empty.ToString(), false, WriteSelectResidenceOption);
            // Guid.ToString() gives lowercase hyphenated text, and the comparison below is
            // ordinal. A list id in uppercase or in braces would match nothing, and the browser
            // would then show the Guid.Empty placeholder, the first option.
            string residenceId = user.ResidenceId != Guid.Empty ? user.ResidenceId.ToString() : ViewBag.ResidenceId?.ToString();
            if (ViewBag.residenceList is ResidencesList residences)
            {
                foreach (ResidenceRequest residence in residences.Items)
                {
                    await WriteOption(residence.ResidenceId, residence.ResidenceId == residenceId, () =>
                    {
                        Write(residence.ResidenceName);
                        return Task.CompletedTask;
                    });
                }
            }
            WriteLiteral("</select></label><br />\n");

            WriteLiteral("<label>Roles <select name=\"Role\" multiple>");
            await WriteOption(nameof(AccountRoleModel.ManagementAdmin), user.Role?.Contains(AccountRoleModel.ManagementAdmin) == true, WriteManagementAdminOption);
            await WriteOption(nameof(AccountRoleModel.SecurityGuard), user.Role?.Contains(AccountRoleModel.SecurityGuard) == true, WriteGuardOption);
            await WriteOption(nameof(AccountRoleModel.User), user.Role?.Contains(AccountRoleModel.User) == true, WriteUserRoleOption);
            await WriteOption(nameof(AccountRoleModel.Technician), user.Role?.Contains(AccountRoleModel.Technician) == true, WriteTechnicianRoleOption);
            WriteLiteral("</select></label><br />\n");

            WriteLiteral("<label>Profile picture <input type=\"file\" name=\"ProfilePicture\" /></label><br />\n<label><input type=\"checkbox\" name=\"Terms\" value=\"true\"");
            WriteLiteral(user.Terms ? " checked" : "");
            // The hidden false comes after the checkbox. If the box is unchecked, only false is
            // posted; if it is checked, both true and false are posted and MVC's bool binding
            // takes the first value, true.
            WriteLiteral(" /> Terms accepted</label><input type=\"hidden\" name=\"Terms\" value=\"false\" /><br />\n<button type=\"submit\">Save</button>\n</form>\n");
        }

        /// <summary>
        /// label, name and type are written unencoded, so callers pass fixed markup for them. Only
        /// value is HTML-encoded, which keeps a quote typed by a user inside the attribute.
        /// </summary>
        private void WriteInput(string name, string label, string value, string type = "text")
        {
            WriteLiteral($"<label>{label} <input type=\"{type}\" name=\"{name}\" value=\"");
            Write(value);
            WriteLiteral("\" /></label><br />\n");
        }

        /// <summary>
        /// The callback runs between the opening and closing tags, so whatever it writes becomes
        /// the option's visible text.
        /// </summary>
        private async Task WriteOption(string value, bool selected, Func<Task> writeText)
        {
            WriteLiteral("<option value=\"");
            Write(value);
            WriteLiteral(selected ? "\" selected>" : "\">");
            await writeText();
            WriteLiteral("</option>");
        }
    }
}
#pragma warning restore 1591
