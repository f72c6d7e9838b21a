using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace SOLRITRA.Web.Tests
{
    public class AuthenticationTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> factory;

        public AuthenticationTests(WebApplicationFactory<Program> factory)
        {
            this.factory = factory;
        }

        [Fact]
        public async Task SignInPageShowsTheForm()
        {
            string page = await factory.CreateClient().GetStringAsync("/Authentication/SignIn");

            Assert.Contains("action=\"/Authentication/SignIn\"", page);
            Assert.Contains("name=\"Email\"", page);
            Assert.Contains("name=\"PasswordHash\"", page);
        }
    }
}
