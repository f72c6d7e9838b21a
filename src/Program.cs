/*
 * Sets up the MVC web app with controllers and views, in-memory session, cookie sign-in and an
 * AuthConfig singleton. It then orders the middleware and maps a default route that opens on the
 * sign-in page.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using SOLRITRA.Web.Utility;

var builder = WebApplication.CreateBuilder(args);

// A blank text field binds as "" rather than null: the gRPC messages' string setters refuse null.
builder.Services.AddControllersWithViews(options =>
{
    options.ModelMetadataDetailsProviders.Add(new KeepEmptyStrings());
    options.Filters.Add(new RedirectFilter());
});
// Session keeps its data in this cache, so session values live in this process only and are lost
// on restart.
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();
builder.Services.AddAuthentication("Cookies").AddCookie("Cookies", options => options.LoginPath = "/Authentication/SignIn");
builder.Services.AddSingleton(builder.Configuration.GetSection("AuthConfig").Get<AuthConfig>() ?? new AuthConfig());

var app = builder.Build();

app.UseRouting();
app.UseSession();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllerRoute("default", "{controller=Authentication}/{action=SignIn}/{id?}");

app.Run();

class KeepEmptyStrings : IDisplayMetadataProvider
{
    public void CreateDisplayMetadata(DisplayMetadataProviderContext context)
    {
        // This is set for every model property, so no string anywhere turns "" into null during
        // binding.
        context.DisplayMetadata.ConvertEmptyStringToNull = false;
    }
}
