/*
 * Checks the sign-in helpers. Authorization shows a greeting when the cache holds a user name and
 * login and register links when it does not. LogOut points its link at the logout URL.
 */
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    public class AccountTests
    {
        private const string AuthTemplate =
            "<span id=\"username\" class=\"who\">guest</span><a id=\"login\">Sign in</a><a id=\"register\">Join</a>";

        [Fact]
        public async Task AuthGreetsTheSignedInUserWithoutLoginLinks()
        {
            var cache = Razor.NewCache();
            await cache.AddUserName("ann");

            var html = await Razor.Render(new Authorization(cache) { Text = "<b>Hello</b>" }, "auth", AuthTemplate);

            // Text stays raw markup and the name follows after one space. The login and register
            // links are removed.
            Assert.Equal("<span id=\"username\" class=\"who\"><b>Hello</b> ann</span>", html);
        }

        [Fact]
        public async Task AuthOffersLoginAndRegisterWhenSignedOut()
        {
            var html = await Razor.Render(new Authorization(Razor.NewCache()) { Text = "Hello" }, "auth", AuthTemplate);

            // With no user name cached, the span is dropped and each link gets its account URL.
            Assert.Equal("<a id=\"login\" href=\"/account/login\">Sign in</a><a id=\"register\" href=\"/account/register\">Join</a>", html);
        }

        [Fact]
        public async Task LogoutLinkGoesToTheLogoutUrl()
        {
            var html = await Razor.Render(new LogOut(), "logout", "<a id=\"link\" href=\"#\">Sign out</a>");

            Assert.Equal("<a id=\"link\" href=\"/account/logout\">Sign out</a>", html);
        }

        [Fact]
        public async Task TargetMissingFromTheTemplateIsLeftAlone()
        {
            // No element has the id link, so the markup comes back unchanged.
            Assert.Equal("<p>Bye</p>", await Razor.Render(new LogOut(), "logout", "<p>Bye</p>"));
        }
    }
}
