/*
 * Tests the helpers that show a single item from the cache: the current post with its label, the
 * current page, and the signed-in user's profile. Cache stores a user name, a comment count of 3,
 * one labelled post and one page. Each test renders either the id-template helper or DivTagHelper
 * or UnorderedListTagHelper with SingleParent set, and expects the same values in the ds- marker
 * places.
 */
using LordetixTechnologies.BloggerDotCore;
using System;
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    public class SingleTests
    {
        /// <summary>
        /// userName defaults to null, which the profile tests use as the signed-out state.
        /// </summary>
        private static async Task<WidgetMemoryCache> Cache(string userName = null)
        {
            var cache = Razor.NewCache();
            await cache.AddUserName(userName);
            await cache.AddCommentCount(3);
            await cache.AddLabel(new Label
            {
                Name = "Travel",
                Post = new Post { Title = "First ice", Content = "<p>Ice &amp; snow</p><img src=\"/ice.jpg\">", PostId = "p2", Author = "ann", PostedDate = new DateTime(2026, 12, 10) }
            });
            await cache.AddPage(new Page { Title = "About", Content = "<p>Cabin</p>", PageId = "about", PageDate = new DateTime(2026, 11, 20) });
            return cache;
        }

        [Fact]
        public async Task SinglePostShowsThePostWithItsImageAndLinks()
        {
            var cache = await Cache();
            var html = await Razor.Render(new SinglePost(cache), "singlepost",
                "<img id=\"image\"><h3 id=\"title\"></h3><small id=\"name\"></small><span id=\"author\"></span><span id=\"commentcount\"></span><div id=\"content\"></div><a id=\"link\"></a>");

            // The link is /{label}/{title}/{id} with the title form-encoded, so its space becomes
            // +. The content is inserted as HTML, not encoded, and the small name element gets the
            // label name.
            Assert.Equal("<img id=\"image\" src=\"/ice.jpg\"><h3 id=\"title\">First ice</h3><small id=\"name\">Travel</small><span id=\"author\">ann</span>" +
                "<span id=\"commentcount\">3</span><div id=\"content\"><p>Ice &amp; snow</p><img src=\"/ice.jpg\"></div><a id=\"link\" href=\"/Travel/First+ice/p2\"></a>", html);

            // With SingleParent "post", the div helper wraps the output in its own div element,
            // and ds-comment-count receives the cached count.
            html = await Razor.Render(new DivTagHelper(cache, Blog.Accounts()) { SingleParent = "post" }, "div",
                "<h3 ds-title></h3><span ds-comment-count></span><div ds-content></div><a ds-link></a>");

            Assert.Equal("<div><h3 ds-title>First ice</h3><span ds-comment-count>3</span><div ds-content><p>Ice &amp; snow</p><img src=\"/ice.jpg\"></div>" +
                "<a ds-link href=\"/Travel/First+ice/p2\"></a></div>", html);
        }

        [Fact]
        public async Task SinglePageShowsThePage()
        {
            var cache = await Cache();
            var html = await Razor.Render(new SinglePage(cache), "singlepage", "<h3 id=\"name\"></h3><div id=\"content\"></div><a id=\"link\"></a>");

            // The page link follows the same /page/{title}/{id} form as the page list.
            Assert.Equal("<h3 id=\"name\">About</h3><div id=\"content\"><p>Cabin</p></div><a id=\"link\" href=\"/page/About/about\"></a>", html);

            // For a single page, the ul helper puts the filled template straight inside ul; the li
            // elements come from the template, not from the helper.
            html = await Razor.Render(new UnorderedListTagHelper(cache, Blog.Accounts()) { SingleParent = "page" }, "ul",
                "<li ds-name></li><li ds-content></li><li><a ds-link></a></li>");

            Assert.Equal("<ul><li ds-name>About</li><li ds-content><p>Cabin</p></li><li><a ds-link href=\"/page/About/about\"></a></li></ul>", html);
        }

        [Fact]
        public async Task ProfileShowsTheSignedInUser()
        {
            var cache = await Cache("ann");
            var html = await Razor.Render(new Profile(cache, Blog.Accounts()), "profile",
                "<img id=\"userimage\"><b id=\"names\"></b><span id=\"firstname\"></span><span id=\"firstletter\"></span><span id=\"email\"></span><span id=\"role\"></span>");

            // The img src is expected to be the account picture as a PNG data URI. names holds the
            // full name, firstletter the first character of the first name and role the account
            // role, and the output ends with a newline.
            Assert.Equal("<img id=\"userimage\" src=\"data:image/png;base64,AQID\"><b id=\"names\">Ann Berg</b><span id=\"firstname\">Ann</span>" +
                "<span id=\"firstletter\">A</span><span id=\"email\">ann@lake.test</span><span id=\"role\">Admin</span>" + Environment.NewLine, html);
        }

        [Fact]
        public async Task DivAndListProfilesPutFirstNameAndFirstLetterInTheirOwnPlaces()
        {
            var cache = await Cache("ann");
            const string template = "<b ds-firstname></b><i ds-firstletter></i>";

            // In the marker forms, ds-firstname and ds-firstletter each get their own value, and
            // neither helper adds the trailing newline the id form writes.
            Assert.Equal("<div><b ds-firstname>Ann</b><i ds-firstletter>A</i></div>",
                await Razor.Render(new DivTagHelper(cache, Blog.Accounts()) { SingleParent = "profile" }, "div", template));
            Assert.Equal("<ul><b ds-firstname>Ann</b><i ds-firstletter>A</i></ul>",
                await Razor.Render(new UnorderedListTagHelper(cache, Blog.Accounts()) { SingleParent = "profile" }, "ul", template));
        }

        [Fact]
        public async Task ProfileOfAUserWithoutPictureHasNoImageSource()
        {
            // An account with no picture must leave the img without any src attribute, not with an
            // empty one.
            var html = await Razor.Render(new Profile(await Cache("bob"), Blog.Accounts()), "profile", "<img id=\"userimage\"><b id=\"firstname\"></b>");

            Assert.StartsWith("<img id=\"userimage\"><b id=\"firstname\">Bob</b>", html);
        }

        [Fact]
        public async Task ProfileIsEmptyWhenSignedOut()
        {
            var cache = await Cache();

            // When signed out, Profile outputs nothing at all, while the div form still outputs
            // its empty div element.
            Assert.Equal(string.Empty, await Razor.Render(new Profile(cache, Blog.Accounts()), "profile", "<b id=\"names\"></b>"));
            Assert.Equal("<div></div>", await Razor.Render(new DivTagHelper(cache, Blog.Accounts()) { SingleParent = "profile" }, "div", "<b ds-names></b>"));
        }
    }
}
