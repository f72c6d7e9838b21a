/*
 * Plain data classes that MVC model binding fills from posted forms and that views read back; only
 * ErrorResponse has any logic, which copies a list of messages. Program registers
 * KeepEmptyStrings, so a blank text field binds here as "", while a field the form never sends
 * keeps its default: null for strings, Guid.Empty, 0, or DateTime.MinValue for dates. Uploads bind
 * as IFormFile or List<IFormFile> only when the form posts multipart, and enum properties bind
 * from member names.
 */
using SOLRITRA.Web;

namespace SOLRITRA.Utility.Models
{
    // The forms and filters of the views, bound by the actions of the same names.

    public class UserVM
    {
        public string ReturnUrl { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// PasswordHash is not a field of the Add form, so binding that form leaves it null.
        /// </summary>
        public string PasswordHash { get; set; }
        /// <summary>
        /// Guid.Empty marks a user not yet saved. The Add view shows the Status select only when
        /// this id is set.
        /// </summary>
        public Guid UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Kept as text rather than DateTime, and written back into the date input unchanged.
        /// </summary>
        public string DOB { get; set; }
        public GenderModel Gender { get; set; }
        public NationalityModel Nationality { get; set; }
        public StatusModel Status { get; set; }
        public string Occupation { get; set; }
        public string NRIC { get; set; }
        public string Passport { get; set; }
        public string PhoneNumber { get; set; }
        public string BankName { get; set; }
        public string AccountHolderName { get; set; }
        public string AccountNumber { get; set; }
        public string ParkingLotNo { get; set; }
        /// <summary>
        /// Bound from a checkbox paired with a hidden false field, so it is false unless the box
        /// was ticked.
        /// </summary>
        public bool Terms { get; set; }
        /// <summary>
        /// The residence placeholder option posts Guid.Empty, so a residence left unchosen binds as
        /// Guid.Empty rather than as an error.
        /// </summary>
        public Guid ResidenceId { get; set; }
        public string ResidenceName { get; set; }
        /// <summary>
        /// Filled from the Add form's multi-select: each chosen option posts a separate Role value,
        /// which becomes one list item.
        /// </summary>
        public List<AccountRole> Role { get; set; }
        /// <summary>
        /// Receives a file only because the Add form posts as multipart/form-data.
        /// </summary>
        public IFormFile ProfilePicture { get; set; }
    }

    public class ForgotPasswordVM
    {
        public string Email { get; set; }
    }

    public class ResetPasswordVM
    {
        public string Token { get; set; }
        public string PasswordHash { get; set; }
        public string ConfirmPassword { get; set; }
    }

    public class ActivateAccountVM
    {
        public string Email { get; set; }
        public string PasswordHash { get; set; }
        public string ConfirmPasswordHash { get; set; }
        public string Otp { get; set; }
    }

    /// <summary>
    /// The model-state errors of a form that did not bind.
    /// </summary>
    public class ErrorResponse
    {
        /// <summary>
        /// ToList copies the sequence at once, so later changes to the source do not show here. A
        /// null sequence throws ArgumentNullException.
        /// </summary>
        public ErrorResponse(IEnumerable<string> errors)
        {
            Errors = errors.ToList();
        }

        /// <summary>
        /// The property is getter-only, but the list itself can still be added to or cleared.
        /// </summary>
        public List<string> Errors { get; }
    }

    public class BuildingVM
    {
        public Guid BuildingId { get; set; }
        public string BuildingName { get; set; }
        public string BuildingPrefix { get; set; }
        public int TotalFloor { get; set; }
        public int UnitPerFloor { get; set; }
        public string Description { get; set; }
        public StatusModel Status { get; set; }
    }

    public class ResidenceVM
    {
        public Guid ResidenceId { get; set; }
        public string ResidenceName { get; set; }
        public ResidenceTypeModel ResidenceType { get; set; }
        public string PhoneNumber { get; set; }
        public string OfficeNumber { get; set; }
        public string EmailAddress { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public StateListModel State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Description { get; set; }
        public StatusModel Status { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Management is a Guid id. ManagementName is a separate string, and nothing here ties it
        /// to that id.
        /// </summary>
        public Guid Management { get; set; }
        public string ManagementName { get; set; }
        /// <summary>
        /// The subscription dates are strings, so they keep whatever format the form sends.
        /// </summary>
        public string SubscriptionStart { get; set; }
        public string SubscriptionEnd { get; set; }
        public int Parkingcount { get; set; }
        public int Residencecount { get; set; }
        /// <summary>
        /// Buildings and Facilities hold only ids, in the shape a multi-select posts them.
        /// ResBuildingVM and ResFacilityVM below pair each id with a name.
        /// </summary>
        public List<Guid> Buildings { get; set; }
        public List<Guid> Facilities { get; set; }
        public List<IFormFile> ResidenceDocs { get; set; }
        public List<ResFacilityVM> ResFacilityVM { get; set; }
        public List<ResBuildingVM> ResBuildingVM { get; set; }
    }

    public class ResFacilityVM
    {
        public Guid FacilityId { get; set; }
        public string FacilityName { get; set; }
    }

    public class ResBuildingVM
    {
        public Guid BuildingId { get; set; }
        public string BuildingName { get; set; }
    }

    /// <summary>
    /// Holds only an id and a name, the shape SerProviderVM and Slot use to name a residence.
    /// </summary>
    public class Residence
    {
        public Guid ResidenceId { get; set; }
        public string ResidenceName { get; set; }
    }

    public class VisitorVM
    {
        /// <summary>
        /// The filter dates are non-nullable DateTime, so a form that leaves them out binds
        /// DateTime.MinValue.
        /// </summary>
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public Guid Building { get; set; }
        public Guid Unit { get; set; }
        /// <summary>
        /// ListStatus is free text here, unlike ComplaintVM, where it is the Status enum.
        /// </summary>
        public string ListStatus { get; set; }
    }

    public class UnitVM
    {
        public Guid UnitId { get; set; }
        public Guid UserId { get; set; }
        public Guid BuildingId { get; set; }
        public string UnitPrefix { get; set; }
        public string UnitFloorNumber { get; set; }
        public string UnitNumber { get; set; }
        public bool IsPrimary { get; set; }
        public UnitRoleModel UnitRole { get; set; }
        public UnitFurnishTypeModel UnitFurnishType { get; set; }
        public UnitType UnitType { get; set; }
        public UnitStatusModel UnitStatus { get; set; }
        /// <summary>
        /// The lease and sold dates are non-nullable, so a unit posted without them gets
        /// DateTime.MinValue.
        /// </summary>
        public DateTime LeaseFrom { get; set; }
        public DateTime LeaseTo { get; set; }
        public double UnitPrice { get; set; }
        public int NumberOfBedRoom { get; set; }
        public int NumberOfBathroom { get; set; }
        public string Description { get; set; }
        public DateTime UnitSoldDate { get; set; }
        public string FromRequest { get; set; }
    }

    public class AccountsVM
    {
        public Guid AccountsId { get; set; }
        public Guid UnitId { get; set; }
        public string FeeTitle { get; set; }
        public double Fees { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Repeat and SendDate are free strings, and nothing here limits their values.
        /// </summary>
        public string Repeat { get; set; }
        public string SendDate { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        /// <summary>
        /// PaymentFor uses Enum.Bill, a type inside something named Enum; System.Enum has no member
        /// of that name.
        /// </summary>
        public Enum.Bill PaymentFor { get; set; }
        public IFormFile PaymentProof { get; set; }
        public AdminpaymentStatusModel VerifiedAdminStatus { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
    }

    public class AnnouncementVM
    {
        public Guid AnnouncementId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public AnnouncementTypeModel AnnouncementType { get; set; }
        public Guid Building { get; set; }
        public Guid Unit { get; set; }
        /// <summary>
        /// Users holds several user ids at once, while Building and Unit are single ids that are
        /// Guid.Empty when not chosen.
        /// </summary>
        public List<Guid> Users { get; set; }
        public List<IFormFile> AnnouncementDocs { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
    }

    public class ComplaintVM
    {
        public Guid ComplaintId { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Status and ListStatus share the Status enum but bind from separate fields.
        /// </summary>
        public Status Status { get; set; }
        public List<IFormFile> ComplaintDocs { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public Guid Building { get; set; }
        public Guid Unit { get; set; }
        public Status ListStatus { get; set; }
    }

    public class CheckpointVM
    {
        public Guid CheckpointId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public StatusModel Status { get; set; }
        public int NumberOfCheckpoint { get; set; }
        /// <summary>
        /// File holds a single upload, unlike the document lists in the other models.
        /// </summary>
        public IFormFile File { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public Guid GuardUserId { get; set; }
    }

    public class ManagementVM
    {
        public Guid ManagementId { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string OfficeNumber { get; set; }
        public string EmailAddress { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public StateListModel State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Description { get; set; }
        public StatusModel Status { get; set; }
        public List<IFormFile> ManagementDocs { get; set; }
    }

    public class TechnicianVM
    {
        public Guid TechnicianId { get; set; }
        /// <summary>
        /// TechnicianUserId is a string while the other user ids here are Guids, so it binds any
        /// text, blank included.
        /// </summary>
        public string TechnicianUserId { get; set; }
        public string TechnicianName { get; set; }
        public string JobTitle { get; set; }
        public string Description { get; set; }
        public Status TechStatus { get; set; }
        public Priorities Priorities { get; set; }
        public List<IFormFile> TechnicianDocs { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
    }

    public class SerProviderVM
    {
        public Guid SerProviderId { get; set; }
        public string CompanyName { get; set; }
        public string Description { get; set; }
        public string PhoneNumber { get; set; }
        public string Link { get; set; }
        public string Natureofbusiness { get; set; }
        public double Price { get; set; }
        public StatusModel Status { get; set; }
        public IFormFile Logo { get; set; }
        public Residence Residence { get; set; }
    }

    public class FacilityVM
    {
        public Guid FacilityId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public StatusModel Status { get; set; }
    }

    public class SlotVM
    {
        public Guid SlotId { get; set; }
        public string SlotName { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public int People { get; set; }
        public StatusModel Status { get; set; }
        public Guid Facility { get; set; }
    }

    /// <summary>
    /// Has the fields of SlotVM, but carries a Residence where SlotVM has a Facility id.
    /// </summary>
    public class Slot
    {
        public Guid SlotId { get; set; }
        public string SlotName { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public int People { get; set; }
        public StatusModel Status { get; set; }
        public Residence Residence { get; set; }
    }

    public class FacilityBookingVM
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public Guid UserId { get; set; }
        public Guid FacilityId { get; set; }
        public StatusModel Status { get; set; }
    }
}

namespace SOLRITRA.Utility.Models.Commitee
{
    public class CommiteeVM
    {
        public Guid CommiteeId { get; set; }
        public Guid ResidenceId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Unit is text here, not the Guid unit id the other models use.
        /// </summary>
        public string Unit { get; set; }
        public string Position { get; set; }
        public string ContactNumber { get; set; }
    }
}

namespace SOLRITRA.Utility.Models.Inquiry
{
    public class InquiryVM
    {
        public Guid InquiryId { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        public StatusModel Status { get; set; }
    }
}

namespace SOLRITRA.Web.Models
{
    /// <summary>
    /// Lives in SOLRITRA.Web.Models, apart from the other models, so code that uses it needs that
    /// namespace.
    /// </summary>
    public class DocBannerVM
    {
        public Guid DocBannerId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DocBannerTypeModel DocBannerType { get; set; }
        public List<IFormFile> DocBannerDocs { get; set; }
    }
}
