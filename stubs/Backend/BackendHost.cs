// Stand-in backend: an ASP.NET Core gRPC server (h2c) with every service the web app calls.
using SOLRITRA.Backend.Services;

namespace SOLRITRA.Backend
{
    public static class BackendHost
    {
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Services.AddGrpc(options => options.Interceptors.Add<AuthInterceptor>());
            builder.Services.AddSingleton<Tokens>();
            builder.Services.AddSingleton<Store>();

            WebApplication app = builder.Build();
            app.Services.GetRequiredService<Store>();
            app.MapGrpcService<AuthenticationService>();
            app.MapGrpcService<DashboardService>();
            app.MapGrpcService<UserService>();
            app.MapGrpcService<ResidenceService>();
            app.MapGrpcService<BuildingService>();
            app.MapGrpcService<FacilityService>();
            app.MapGrpcService<ManagementService>();
            app.MapGrpcService<UnitService>();
            app.MapGrpcService<AccountsService>();
            app.MapGrpcService<VisitorService>();
            app.MapGrpcService<AnnouncementService>();
            app.MapGrpcService<ComplaintService>();
            app.MapGrpcService<DocBannerService>();
            app.MapGrpcService<InquiryService>();
            app.MapGrpcService<CommiteeService>();
            app.MapGrpcService<CheckpointService>();
            app.MapGrpcService<TechnicianService>();
            app.MapGrpcService<SerProviderService>();
            app.MapGrpcService<SlotService>();
            app.MapGrpcService<FacilityBookingService>();
            return app;
        }
    }
}
