/*
 * Checks how the URL tag helpers rewrite asset paths and how Anchor builds its href, rendering
 * each helper through Razor.Render and inspecting the attribute it writes.
 */
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    public class UrlTests
    {
        /// <summary>
        /// Regex tail for the version query: "?v=" then 36 lowercase hex digits or hyphens, ending
        /// at the attribute's closing quote.
        /// </summary>
        private const string Version = @"\?v=[0-9a-f-]{36}""";

        [Fact]
        public async Task AssetUrlsBecomeRootRelative()
        {
            // Relative and "~/" paths become root-relative, while absolute https and data: URLs
            // pass through untouched.
            Assert.Contains("src=\"/images/a.png\"", await Razor.Render(new Image { Src = "images/a.png" }, "img"));
            Assert.Contains("src=\"/media/v.mp4\"", await Razor.Render(new Source { Src = "~/media/v.mp4" }, "source"));
            Assert.Contains("src=\"https://cdn.test/a.png\"", await Razor.Render(new Image { Src = "https://cdn.test/a.png" }, "img"));
            Assert.Matches("href=\"/css/site.css" + Version, await Razor.Render(new link { Href = "css/site.css" }, "link"));
            Assert.Matches("src=\"/js/site.js" + Version, await Razor.Render(new script { Src = "~/js/site.js" }, "script"));
            Assert.Matches("href=\"/theme/" + Version, await Razor.Render(new Base { Href = "theme/" }, "base"));
            // When the path already has a query, the version is appended after an encoded "&amp;"
            // instead of "?".
            Assert.Matches("href=\"/css/site.css\\?theme=dark&amp;v=[0-9a-f-]{36}\"", await Razor.Render(new link { Href = "css/site.css?theme=dark" }, "link"));
            Assert.Contains("href=\"data:image/png;base64,AAAA\"", await Razor.Render(new link { Href = "data:image/png;base64,AAAA" }, "link"));
        }

        /// <summary>
        /// Without a linkType, a plain path gains a leading slash, while "/", "mailto:" and "#"
        /// hrefs are kept. With a linkType the "#" href is ignored and the account URL is used,
        /// with "forget" mapping to resetpassword.
        /// </summary>
        [Theory]
        [InlineData(null, "about", "/about")]
        [InlineData(null, "/label/news", "/label/news")]
        [InlineData(null, "mailto:ann@lake.test", "mailto:ann@lake.test")]
        [InlineData(null, "#comments", "#comments")]
        [InlineData("login", "#", "/account/login")]
        [InlineData("logout", "#", "/account/logout")]
        [InlineData("register", "#", "/account/register")]
        [InlineData("forget", "#", "/account/resetpassword")]
        public async Task AnchorGoesToItsPathOrItsAccountUrl(string linkType, string href, string expected)
        {
            var html = await Razor.Render(new Anchor { Href = href, linkType = linkType }, "a", "go");

            Assert.Equal($"<a href=\"{expected}\">go</a>", html);
        }
    }
}
