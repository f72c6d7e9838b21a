/*
 * Writes the label text for dropdown options on a Razor page typed to UserVM: gender, nationality,
 * role and status choices, plus the "Select ..." prompt entries. Some labels come from
 * GenderModel, AccountRoleModel or StatusModel members through Write, and the rest are fixed
 * literals through WriteLiteral. Each helper appends to the page's current output, so it must run
 * during rendering at the spot where its label should appear.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using SOLRITRA.Web;

    internal sealed partial class Views_User_Add : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<SOLRITRA.Utility.Models.UserVM>
    {
        #pragma warning disable 1998
        private async Task WriteMaleOption()
        {
            // Write HTML-encodes the value before output, so model-supplied labels are escaped.
            Write(GenderModel.Male);
        }

        private async Task WriteFemaleOption()
        {
            Write(GenderModel.Female);
        }

        private async Task WriteOthersOption()
        {
            // WriteLiteral emits the text raw, without encoding, which only suits fixed strings
            // like this one.
            WriteLiteral("Others");
        }

        private async Task WriteSelectGenderOption()
        {
            WriteLiteral("Select Gender");
        }

        private async Task WriteMalaysianOption()
        {
            WriteLiteral("Malaysian");
        }

        private async Task WriteNonMalaysianOption()
        {
            WriteLiteral("Non Malaysian");
        }

        private async Task WriteSelectNationalityOption()
        {
            WriteLiteral("Select Nationality");
        }

        private async Task WriteManagementAdminOption()
        {
            WriteLiteral("Management Admin");
        }

        private async Task WriteGuardOption()
        {
            WriteLiteral("Guard");
        }

        private async Task WriteUserRoleOption()
        {
            Write(AccountRoleModel.User);
        }

        private async Task WriteTechnicianRoleOption()
        {
            Write(AccountRoleModel.Technician);
        }

        private async Task WriteActiveStatusOption()
        {
            Write(StatusModel.Active);
        }

        private async Task WriteSuspendedStatusOption()
        {
            Write(StatusModel.Suspended);
        }

        private async Task WriteSelectResidenceOption()
        {
            WriteLiteral("Select Residence");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
