/*
 * Tests the helpers that list posts, comparing each id-template helper with DivTagHelper or
 * UnorderedListTagHelper given a ParentName and a ds- marker template. Cache stores every post as
 * post data but only the first two as the post body, so the body lists show two titles while the
 * recent and feature lists show all four. List maps a short key to a helper, tag and template, and
 * Render runs it. Titles reads the h3 texts in order, so each case compares a pipe-joined title
 * list or the links in one post's block.
 */
using LordetixTechnologies.BloggerDotCore;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    public class PostListTests
    {
        private const string IdTemplate = "<h3 id=\"title\"></h3><a id=\"link\"></a><a id=\"sociallink\" href=\"https://share.test/?u=\"></a>";
        private const string MarkerTemplate = "<h3 ds-title></h3><a ds-link></a><a ds-sociallink href=\"https://share.test/?u=\"></a>";

        private static async Task<WidgetMemoryCache> Cache(params ViewPost[] posts)
        {
            var cache = Razor.NewCache();
            await cache.AddPostData(posts);
            // Only the first two posts become the body, which is what the "blogbody" and "div
            // body" cases expect.
            await cache.AddPostBody(posts.Take(2));
            return cache;
        }

        /// <summary>
        /// Keys that start with "div " keep the rest as ParentName. Any other key not listed loses
        /// its first three characters, so "ul recent" gives recent and "ul label" gives label.
        /// </summary>
        private static (TagHelper Helper, string Tag, string Template) List(string list, IWidgetMemoryCache cache) => list switch
        {
            "blogbody" => (new BlogBody(cache), "blogbody", IdTemplate),
            "recentposts" => (new RecentPosts(cache), "recentposts", IdTemplate),
            "featureposts" => (new FeaturePosts(cache), "featureposts", IdTemplate),
            "posttypes" => (new PostTypes(cache) { Type = "travel" }, "posttypes", IdTemplate),
            "multiplelabels" => (new MultipleLabels(cache), "multiplelabels", IdTemplate),
            _ when list.StartsWith("div ") => (new DivTagHelper(cache, Blog.Accounts()) { ParentName = list.Substring(4) }, "div", MarkerTemplate),
            _ => (new UnorderedListTagHelper(cache, Blog.Accounts()) { ParentName = list.Substring(3) }, "ul", MarkerTemplate)
        };

        private static async Task<string> Render(string list, IWidgetMemoryCache cache)
        {
            var (helper, tag, template) = List(list, cache);
            return await Razor.Render(helper, tag, template);
        }

        /// <summary>
        /// [^&gt;]* lets the heading carry either id="title" or the bare ds-title marker, so one
        /// regex reads both template forms.
        /// </summary>
        private static string Titles(string html) =>
            string.Join("|", Regex.Matches(html, "<h3[^>]*>(.*?)</h3>").Select(match => match.Groups[1].Value));

        /// <summary>
        /// Each list has its own expected order. The recent lists keep the stored order, and the
        /// feature lists put Canoe trip and First ice first. posttypes with Type "travel" and a
        /// ParentName of Travel keep only those same two posts.
        /// </summary>
        [Theory]
        [InlineData("blogbody", "Smoked trout|Canoe trip")]
        [InlineData("recentposts", "Smoked trout|Canoe trip|First ice|Blueberry pie")]
        [InlineData("featureposts", "Canoe trip|First ice|Smoked trout|Blueberry pie")]
        [InlineData("posttypes", "Canoe trip|First ice")]
        [InlineData("multiplelabels", "Smoked trout|Canoe trip")]
        [InlineData("div body", "Smoked trout|Canoe trip")]
        [InlineData("ul recent", "Smoked trout|Canoe trip|First ice|Blueberry pie")]
        [InlineData("div feature", "Canoe trip|First ice|Smoked trout|Blueberry pie")]
        [InlineData("ul label", "Smoked trout|Canoe trip")]
        [InlineData("div Travel", "Canoe trip|First ice")]
        public async Task PostListRepeatsItsTemplateForEachPost(string list, string titles)
        {
            var html = await Render(list, await Cache(Blog.Posts()));

            Assert.Equal(titles, Titles(html));
        }

        /// <summary>
        /// Post lists link to /{label}/{slug}/{id}, while the label lists link to /label/{name} but
        /// still put the post's own path in the share link.
        /// </summary>
        [Theory]
        [InlineData("blogbody", "href=\"/Travel/canoe-trip/p2\"", "href=\"https://share.test/?u=/Travel/canoe-trip/p2\"")]
        [InlineData("recentposts", "href=\"/Travel/canoe-trip/p2\"", "href=\"https://share.test/?u=/Travel/canoe-trip/p2\"")]
        [InlineData("featureposts", "href=\"/Travel/first-ice/p3\"", "href=\"https://share.test/?u=/Travel/first-ice/p3\"")]
        [InlineData("posttypes", "href=\"/Travel/first-ice/p3\"", "href=\"https://share.test/?u=/Travel/first-ice/p3\"")]
        [InlineData("ul recent", "href=\"/Travel/canoe-trip/p2\"", "href=\"https://share.test/?u=/Travel/canoe-trip/p2\"")]
        [InlineData("multiplelabels", "href=\"/label/Travel\"", "href=\"https://share.test/?u=/Travel/canoe-trip/p2\"")]
        [InlineData("div label", "href=\"/label/Travel\"", "href=\"https://share.test/?u=/Travel/canoe-trip/p2\"")]
        public async Task EachPostLinksToItselfOrItsLabel(string list, string link, string shareLink)
        {
            var html = await Render(list, await Cache(Blog.Posts()));

            // The lookahead splits before each <h3 without consuming it. Index 0 is the empty text
            // before the first heading, so [2] is the second post's block.
            var second = Regex.Split(html, "(?=<h3)")[2];
            Assert.Contains(link, second);
            Assert.Contains(shareLink, second);
        }

        [Theory]
        [InlineData("recentposts")]
        [InlineData("div recent")]
        public async Task CountIndexAndExcludeNarrowTheList(string list)
        {
            var (helper, tag, template) = List(list, await Cache(Blog.Posts()));
            // dynamic lets Count, Exclude and Index be set on either helper type without a cast;
            // each value stays on the helper, so the narrowing builds up across the three renders.
            dynamic attributes = helper;

            attributes.Count = 3;
            Assert.Equal("Smoked trout|Canoe trip|First ice", Titles(await Razor.Render(helper, tag, template)));
            // With Count 3 still set, excluding recipes must drop Smoked trout and leave two
            // titles.
            attributes.Exclude = "recipes";
            Assert.Equal("Canoe trip|First ice", Titles(await Razor.Render(helper, tag, template)));
            // Index 1 then keeps only the second of those two.
            attributes.Index = 1;
            Assert.Equal("First ice", Titles(await Razor.Render(helper, tag, template)));
        }

        [Fact]
        public async Task ExcludeListIgnoresCaseAndSpacesAfterCommas()
        {
            // The entries are split on commas, with the space after a comma and case differences
            // ignored, so "Winter, Recipes" drops posts under either label.
            var html = await Razor.Render(new FeaturePosts(await Cache(Blog.Posts())) { Exclude = "Winter, Recipes" }, "featureposts", IdTemplate);

            Assert.Equal("Canoe trip|First ice", Titles(html));
        }

        [Fact]
        public async Task ExcludeWithNothingCachedRendersNothing()
        {
            // A fresh cache holds no posts or pages, so with Exclude set each helper must output
            // an empty string.
            var cache = Razor.NewCache();

            Assert.Equal(string.Empty, await Razor.Render(new FeaturePosts(cache) { Exclude = "recipes" }, "featureposts", IdTemplate));
            Assert.Equal(string.Empty, await Razor.Render(new PostTypes(cache) { Type = "travel", Exclude = "recipes" }, "posttypes", IdTemplate));
            Assert.Equal(string.Empty, await Razor.Render(new MultiplePages(cache) { Exclude = "about" }, "multiplepages", IdTemplate));
        }

        [Fact]
        public async Task TitleAndContentAreCutToTheirLengths()
        {
            // A 130-character title and 250-character content are both longer than the default
            // cuts of 120 and 200 that the first assertion expects.
            var post = Blog.Post("Travel", new string('t', 130), "p9", "/a.png");
            post.Content = new string('c', 250);
            var cache = await Cache(post);

            Assert.StartsWith("<h3 id=\"title\">" + new string('t', 120) + "</h3><p id=\"content\">" + new string('c', 200) + "</p>",
                await Razor.Render(new BlogBody(cache), "blogbody", "<h3 id=\"title\"></h3><p id=\"content\"></p>"));
            // TitleLength and ContentLength override those cuts on DivTagHelper, here to 5 and 7
            // characters.
            Assert.Contains("<h3 ds-title>ttttt</h3><p ds-content>ccccccc</p>",
                await Razor.Render(new DivTagHelper(cache, Blog.Accounts()) { ParentName = "body", TitleLength = 5, ContentLength = 7 }, "div", "<h3 ds-title></h3><p ds-content></p>"));
        }

        [Theory]
        [InlineData("blogbody")]
        [InlineData("div body")]
        public async Task EmptyBodySaysNoKeywordsFound(string list)
        {
            // With no posts cached, both body forms must print this centred message, including its
            // trailing space.
            Assert.Contains("<p style=\"text-align: center; color: black;\">no keywords found </p>", await Render(list, await Cache()));
        }

        [Fact]
        public async Task PostWithoutImageGetsItsFirstLetterDrawn()
        {
            // Count = 2 keeps the first two posts. The first has no image, so it gets a drawn PNG
            // data URI, and the second keeps its own image path.
            var html = await Razor.Render(new RecentPosts(await Cache(Blog.Posts())) { Count = 2 }, "recentposts", "<img id=\"image\">");

            var sources = Regex.Matches(html, "src=\"([^\"]*)\"").Select(match => match.Groups[1].Value).ToArray();
            Assert.StartsWith("data:image/png;base64,", sources[0]);
            Assert.Equal("/canoe.jpg", sources[1]);
        }
    }
}
