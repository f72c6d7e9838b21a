extern alias backend;

using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using BackendHost = backend::SOLRITRA.Backend.BackendHost;
using Store = backend::SOLRITRA.Backend.Store;

namespace SOLRITRA.Web.Tests
{
    /// <summary>
    /// The stand-in backend on a free loopback port, and the web app pointed at it.
    /// </summary>
    public class StandIn : IAsyncLifetime
    {
        public const string ManagerEmail = "manager@solritra.test";
        public const string ManagerPassword = "Manager#2026";
        public const string ResidenceId = "11111111-1111-1111-1111-111111111111";

        private WebApplication backendApp;

        public WebApplication Backend => backendApp;
        private WebApplicationFactory<Program> web;

        public Store Store => backendApp.Services.GetRequiredService<Store>();
        public string AdminEmail => backendApp.Configuration["SuperAdmin:Email"];
        public string AdminPassword => backendApp.Configuration["SuperAdmin:Password"];

        public async Task InitializeAsync()
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "Backend")))
            {
                root = Path.GetDirectoryName(root);
            }
            backendApp = BackendHost.Build(new[] { "--contentRoot", Path.Combine(root, "stubs", "Backend"), "--urls", "http://127.0.0.1:0" });
            await backendApp.StartAsync();
            Environment.SetEnvironmentVariable("SOLRITRA_BACKEND", backendApp.Urls.First());
            web = new WebApplicationFactory<Program>();
        }

        public async Task DisposeAsync()
        {
            web.Dispose();
            await backendApp.StopAsync();
        }

        /// <summary>
        /// A browser of the web app: cookies kept, redirects not followed.
        /// </summary>
        public HttpClient Browser()
        {
            return web.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        }

        public async Task<HttpClient> SignedIn(string email, string password)
        {
            HttpClient browser = Browser();
            HttpResponseMessage response = await browser.Post("/Authentication/SignIn", ("Email", email), ("PasswordHash", password));
            Assert.Equal("/Dashboard/Index", response.Headers.Location?.OriginalString);
            return browser;
        }

        public Task<HttpClient> Admin() => SignedIn(AdminEmail, AdminPassword);

        public Task<HttpClient> Manager() => SignedIn(ManagerEmail, ManagerPassword);

        /// <summary>
        /// Runs a request while the web app's backend address is a closed loopback port: the tests
        /// of this collection run one at a time.
        /// </summary>
        public async Task<T> WhileBackendIsDown<T>(Func<Task<T>> request)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("SOLRITRA_BACKEND", $"http://127.0.0.1:{port}");
            try
            {
                return await request();
            }
            finally
            {
                Environment.SetEnvironmentVariable("SOLRITRA_BACKEND", backendApp.Urls.First());
            }
        }

        /// <summary>
        /// The last mail sent to this address.
        /// </summary>
        public string LastMailTo(string email)
        {
            lock (Store.Mails)
            {
                return Store.Mails.Last(mail => mail.StartsWith($"To {email}:"));
            }
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }

    public static class BrowserExtensions
    {
        public static Task<HttpResponseMessage> Post(this HttpClient browser, string url, params (string Name, string Value)[] fields)
        {
            return browser.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value))));
        }

        /// <summary>
        /// Posts a multipart form: text fields and files (field name, file name, content type, bytes).
        /// </summary>
        public static Task<HttpResponseMessage> PostFiles(this HttpClient browser, string url, (string Name, string Value)[] fields, params (string Name, string FileName, string ContentType, byte[] Bytes)[] files)
        {
            var form = new MultipartFormDataContent();
            foreach ((string name, string value) in fields)
            {
                form.Add(new StringContent(value), name);
            }
            foreach ((string name, string fileName, string contentType, byte[] bytes) in files)
            {
                var file = new ByteArrayContent(bytes);
                file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                form.Add(file, name, fileName);
            }
            return browser.PostAsync(url, form);
        }

        /// <summary>
        /// Presses a button of page that posts to url, such as Delete: the page's anti-forgery token
        /// goes with it.
        /// </summary>
        public static Task<HttpResponseMessage> Press(this HttpClient browser, string page, string url)
        {
            string token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            return browser.Post(url, ("__RequestVerificationToken", token));
        }

        /// <summary>
        /// A link to url, or a post to it without a page's anti-forgery token, is refused.
        /// </summary>
        public static async Task AssertOnlyItsFormPosts(this HttpClient browser, string url)
        {
            Assert.Equal(HttpStatusCode.MethodNotAllowed, (await browser.GetAsync(url)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await browser.PostAsync(url, null)).StatusCode);
        }

        /// <summary>
        /// The id that follows linkStart (such as "/Building/Add?bId=") in the table row of a page
        /// that holds text.
        /// </summary>
        public static string IdInRow(this string page, string text, string linkStart)
        {
            string row = Regex.Matches(page, "<tr>.*?</tr>", RegexOptions.Singleline).Select(m => m.Value).First(r => r.Contains(text));
            return Regex.Match(row, Regex.Escape(linkStart) + "([0-9a-f-]{36})").Groups[1].Value;
        }

        /// <summary>
        /// Follows redirects and returns the page that ends them.
        /// </summary>
        public static async Task<string> Page(this HttpClient browser, HttpResponseMessage response)
        {
            while (response.StatusCode == HttpStatusCode.Redirect)
            {
                response = await browser.GetAsync(response.Headers.Location);
            }
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());
        }

        public static async Task<string> Page(this HttpClient browser, string url)
        {
            return await browser.Page(await browser.GetAsync(url));
        }
    }
}
