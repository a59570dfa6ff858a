/*
 * Tests the head helper, which fills the template's keyword, description and Open Graph meta tags
 * from the cache and appends favicon and script tags. It also tests the preview body, which adds a
 * banner and footer after the page markup. SiteCache stores a site title, keywords and
 * description. Adding a label with a post switches the head to that post's title, text and first
 * image, or to a drawn first-letter image when the post has none. Meta pulls one og: content value
 * out of the rendered head.
 */
using LordetixTechnologies.BloggerDotCore;
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    public class PageTests
    {
        private const string HeadTemplate =
            "<title>x</title><meta name=\"keywords\" content=\"\"><meta name=\"description\" content=\"\">" +
            "<meta property=\"og:image\" content=\"\"><meta property=\"og:title\" content=\"\"><meta property=\"og:description\" content=\"\">";

        private static HeadTagHelper Head(WidgetMemoryCache cache) => new HeadTagHelper(cache, Blog.Configuration);

        /// <summary>
        /// The pattern matches only property= attributes, so the name="keywords" and
        /// name="description" tags are checked separately with Assert.Contains.
        /// </summary>
        private static string Meta(string html, string property) =>
            Regex.Match(html, $"<meta property=\"{property}\" content=\"([^\"]*)\"").Groups[1].Value;

        private static async Task<WidgetMemoryCache> SiteCache()
        {
            var cache = Razor.NewCache();
            await cache.AddTitle("Lake Notes");
            await cache.AddKeyword("lakes, notes");
            await cache.AddDescription("Notes from the lake");
            return cache;
        }

        [Fact]
        public async Task HeadFillsMetaFromTheCacheAndAddsFaviconAndScripts()
        {
            var html = await Razor.Render(Head(await SiteCache()), "head", HeadTemplate);

            Assert.StartsWith("<head><title>x</title>", html);
            Assert.Contains("<meta name=\"keywords\" content=\"lakes, notes\">", html);
            Assert.Contains("<meta name=\"description\" content=\"Notes from the lake\">", html);
            // With no post cached, og:image falls back to the favicon under the configured site
            // URL, while the shortcut icon link uses the relative path.
            Assert.Equal("http://blog.test/favicon.png", Meta(html, "og:image"));
            Assert.Equal("Lake Notes", Meta(html, "og:title"));
            Assert.Equal("Notes from the lake", Meta(html, "og:description"));
            Assert.Contains("<link rel=\"shortcut icon\" href=\"/favicon.png\"", html);
            // The question mark is escaped because it is a regex quantifier, and the pattern ends
            // at ?v= so any value after it passes.
            Assert.Matches("<script src=\"/adminwwwroot/js/microsoft/signalr/dist/browser/signalr.min.js\\?v=", html);
            Assert.Matches("<script src=\"/adminwwwroot/js/d9c81e89-0f2e-4dcc-bbab-daee137e4502.js\\?v=", html);
            Assert.EndsWith("</head>", html);
        }

        [Fact]
        public async Task HeadOfASinglePostTakesItsTitleTextAndFirstImage()
        {
            var cache = await SiteCache();
            // The content holds an HTML entity, two images and 400 filler characters, so the test
            // can check both the image choice and the text cut.
            var content = "<p>Ice &amp; snow</p><img src=\"https://cdn.test/ice.png\"><img src=\"/b.png\">" + new string('x', 400);
            await cache.AddLabel(new Label { Name = "Winter", Post = new Post { Title = "Frozen lake", Content = content } });

            var html = await Razor.Render(Head(cache), "head", HeadTemplate);

            // Only the first img src is used, and here that absolute URL is kept as it is.
            Assert.Equal("https://cdn.test/ice.png", Meta(html, "og:image"));
            Assert.Equal("Frozen lake", Meta(html, "og:title"));
            // The tags are stripped and the entity is kept as written. The 14 characters of text
            // plus 290 of the 400 x's give 304 characters in all, and the same value must appear
            // in the name="description" tag.
            Assert.Equal("Ice &amp; snow" + new string('x', 290), Meta(html, "og:description"));
            Assert.Contains("<meta name=\"description\" content=\"Ice &amp; snow" + new string('x', 290) + "\">", html);
        }

        [Fact]
        public async Task HeadOfAPostWithoutImageDrawsItsFirstLetter()
        {
            var cache = await SiteCache();
            await cache.AddLabel(new Label { Name = "Winter", Post = new Post { Title = "Frozen lake", Content = "<p>No pictures</p>" } });

            var image = Meta(await Razor.Render(Head(cache), "head", HeadTemplate), "og:image");

            Assert.StartsWith("data:image/png;base64,", image);
            using var bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(image.Substring("data:image/png;base64,".Length))));
            // The drawn first-letter image is expected to be a 1000 by 1000 PNG, larger than the
            // 100 by 100 comment initials.
            Assert.Equal(new Size(1000, 1000), bitmap.Size);
        }

        [Fact]
        public async Task BodyKeepsThePageFirstThenPreviewBannerAndFooter()
        {
            var html = await Razor.Render(new PreviewBody(), "body", "<main>page</main>");

            Assert.StartsWith("<body><main>page</main>", html);
            // (?s) lets . match line breaks, so the banner and footer may sit on later lines but
            // must follow </main> in that order.
            Assert.Matches("(?s)</main>.*Preview.*Powered By", html);
            Assert.EndsWith("</body>", html);
        }
    }
}
