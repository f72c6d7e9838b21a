// Stand-in backend: the in-memory store behind every service. At start it loads data.json: the
// records only the residents', guards' and technicians' mobile app makes (visitors, facility
// bookings, checkpoint visits, unit requests, a technician's proof image), with the residence,
// buildings, units, facilities, checkpoints and users they belong to.
using System.Collections.Concurrent;
using System.Text.Json;
using Google.Protobuf;
using SOLRITRA.Web;

namespace SOLRITRA.Backend
{
    public class Store
    {
        public readonly Table<UserRequest> Users = new(r => r.UserId, (r, id) => r.UserId = id);
        public readonly Table<ResidenceRequest> Residences = new(r => r.ResidenceId, (r, id) => r.ResidenceId = id);
        public readonly Table<BuildingRequest> Buildings = new(r => r.BuildingId, (r, id) => r.BuildingId = id);
        public readonly Table<FacilityRequest> Facilities = new(r => r.FacilityId, (r, id) => r.FacilityId = id);
        public readonly Table<ManagementRequest> Managements = new(r => r.ManagementId, (r, id) => r.ManagementId = id);
        public readonly Table<UnitRequest> Units = new(r => r.UnitId, (r, id) => r.UnitId = id);
        public readonly Table<AccountsRequest> Accounts = new(r => r.AccountsId, (r, id) => r.AccountsId = id);
        public readonly Table<VisitorRequest> Visitors = new(r => r.VisitorId, (r, id) => r.VisitorId = id);
        public readonly Table<AnnouncementRequest> Announcements = new(r => r.AnnouncementId, (r, id) => r.AnnouncementId = id);
        public readonly Table<ComplaintRequest> Complaints = new(r => r.ComplaintId, (r, id) => r.ComplaintId = id);
        public readonly Table<DocBannerRequest> DocBanners = new(r => r.DocBannerId, (r, id) => r.DocBannerId = id);
        public readonly Table<InquiryRequest> Inquiries = new(r => r.InquiryId, (r, id) => r.InquiryId = id);
        public readonly Table<CommiteeRequest> Commitees = new(r => r.CommiteeId, (r, id) => r.CommiteeId = id);
        public readonly Table<CheckpointRequest> Checkpoints = new(r => r.CheckpointId, (r, id) => r.CheckpointId = id);
        public readonly Table<CheckpointVisitRequest> CheckpointVisits = new(r => r.CheckpointVisitId, (r, id) => r.CheckpointVisitId = id);
        public readonly Table<TechnicianRequest> Technicians = new(r => r.TechnicianId, (r, id) => r.TechnicianId = id);
        public readonly Table<SerProviderRequest> SerProviders = new(r => r.SerProviderId, (r, id) => r.SerProviderId = id);
        public readonly Table<SlotRequest> Slots = new(r => r.SlotId, (r, id) => r.SlotId = id);
        public readonly Table<FacilityBookingRequest> FacilityBookings = new(r => r.FacilityBookingId, (r, id) => r.FacilityBookingId = id);

        /// <summary>
        /// Each user's password, activation code and refresh token, by user id.
        /// </summary>
        public readonly ConcurrentDictionary<string, string> Passwords = new();
        public readonly ConcurrentDictionary<string, string> ActivationCodes = new();
        public readonly ConcurrentDictionary<string, string> RefreshTokens = new();

        /// <summary>
        /// The mail the real server would send; each is also written to the log.
        /// </summary>
        public readonly List<string> Mails = new();

        private readonly ILogger<Store> logger;

        public Store(IConfiguration configuration, IWebHostEnvironment environment, ILogger<Store> logger)
        {
            this.logger = logger;
            var superAdmin = new UserRequest
            {
                UserId = Guid.NewGuid().ToString(),
                FirstName = "Super",
                LastName = "Administrator",
                Email = configuration["SuperAdmin:Email"],
                Status = StatusModel.Active,
                ResidenceId = Guid.Empty.ToString(),
                Role = { AccountRoleModel.SuperAdministrator }
            };
            Users.Load(superAdmin);
            Passwords[superAdmin.UserId] = configuration["SuperAdmin:Password"];

            using JsonDocument data = JsonDocument.Parse(File.ReadAllText(Path.Combine(environment.ContentRootPath, "data.json")));
            JsonElement root = data.RootElement;
            Load(root, "Residences", Residences);
            Load(root, "Managements", Managements);
            Load(root, "Buildings", Buildings);
            Load(root, "Facilities", Facilities);
            Load(root, "Units", Units);
            Load(root, "Users", Users);
            Load(root, "Visitors", Visitors);
            Load(root, "FacilityBookings", FacilityBookings);
            Load(root, "Checkpoints", Checkpoints);
            Load(root, "CheckpointVisits", CheckpointVisits);
            Load(root, "Technicians", Technicians);
            foreach (JsonProperty password in root.GetProperty("Passwords").EnumerateObject())
            {
                Passwords[password.Name] = password.Value.GetString();
            }
        }

        private static void Load<T>(JsonElement root, string name, Table<T> table) where T : IMessage<T>, new()
        {
            foreach (JsonElement row in root.GetProperty(name).EnumerateArray())
            {
                table.Load(JsonParser.Default.Parse<T>(row.GetRawText()));
            }
        }

        public void Mail(string to, string text)
        {
            lock (Mails)
            {
                Mails.Add($"To {to}: {text}");
            }
            logger.LogInformation("Mail to {To}: {Text}", to, text);
        }

        /// <summary>
        /// The ids of the buildings of a residence.
        /// </summary>
        public HashSet<string> BuildingIdsOf(string residenceId)
        {
            return Residences.Find(residenceId)?.ResBuilding.Select(b => b.BuildingId).ToHashSet() ?? new HashSet<string>();
        }
    }
}
