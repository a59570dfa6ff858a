/*
 * Tests the list helpers that repeat their child template once per cached item: pages, comments
 * and pagination links. Cache fills a fresh memory cache with one label name, the given page
 * numbers, two pages and three comments, and each test renders one or two helpers over it. The
 * id-template helpers and DivTagHelper or UnorderedListTagHelper, given a ParentName and a ds-
 * marker template, are expected to fill in the same values. Each repeated copy is followed by
 * Environment.NewLine.
 */
using LordetixTechnologies.BloggerDotCore;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    public class ListTests
    {
        /// <summary>
        /// The page numbers go straight to AddPagination, so Cache() stores an empty list and
        /// Cache(1, 2) stores two pages; the label name becomes the first segment of every expected
        /// pagination link.
        /// </summary>
        private static async Task<WidgetMemoryCache> Cache(params int[] pagination)
        {
            var cache = Razor.NewCache();
            await cache.AddLabelName("Travel");
            await cache.AddPagination(pagination);
            await cache.AddPageData(new[]
            {
                new ViewPage { PageName = "About", PageId = "about", TitleFirstLetter = "A", Date = DateTime.Now },
                new ViewPage { PageName = "Contact", PageId = "contact", TitleFirstLetter = "C", Date = DateTime.Now }
            });
            // The comments are stored in array order, and Select's index gives them the ids c0, c1
            // and c2; NameFirstLetter is the first character of each name.
            await cache.AddCommentData(new[] { "Bob", "Cleo", "Ann" }.Select((name, index) => new ViewComment
            {
                Name = name, Content = "Comment by " + name, FormattedDate = "Dec 1", NameFirstLetter = name.Substring(0, 1), CommentId = "c" + index, Date = DateTime.Now
            }).ToArray());
            return cache;
        }

        [Fact]
        public async Task PageListLinksEachPage()
        {
            var cache = await Cache();
            var html = await Razor.Render(new MultiplePages(cache), "multiplepages",
                "<a id=\"link\"><span id=\"name\"></span></a><a id=\"sociallink\" href=\"https://share.test/?u=\"></a>");

            // Each page link is /page/{PageName}/{PageId}, and the same path is appended to the
            // sociallink href after its existing query prefix, so the share URL ends with the page
            // link.
            Assert.Equal("<a id=\"link\" href=\"/page/About/about\"><span id=\"name\">About</span></a><a id=\"sociallink\" href=\"https://share.test/?u=/page/About/about\"></a>" + Environment.NewLine +
                "<a id=\"link\" href=\"/page/Contact/contact\"><span id=\"name\">Contact</span></a><a id=\"sociallink\" href=\"https://share.test/?u=/page/Contact/contact\"></a>" + Environment.NewLine, html);

            // ParentName "page" picks the same page data for the marker form; unlike the id
            // helper, the output is wrapped in the div element itself.
            html = await Razor.Render(new DivTagHelper(cache, Blog.Accounts()) { ParentName = "page" }, "div", "<a ds-link><span ds-name></span></a>");

            Assert.Equal("<div><a ds-link href=\"/page/About/about\"><span ds-name>About</span></a>" + Environment.NewLine +
                "<a ds-link href=\"/page/Contact/contact\"><span ds-name>Contact</span></a>" + Environment.NewLine + "</div>", html);
        }

        [Fact]
        public async Task CommentListShowsEachCommentWithADrawnInitial()
        {
            var cache = await Cache();
            var html = await Razor.Render(new MultipleComments(cache), "multiplecomments", "<img id=\"image\"><b id=\"name\"></b><span id=\"firstLetter\"></span><p id=\"content\"></p>");

            // The names must come out in the order they were stored, not sorted.
            Assert.Equal("Bob|Cleo|Ann", string.Join("|", Regex.Matches(html, "<b id=\"name\">(.*?)</b>").Select(match => match.Groups[1].Value)));
            Assert.Contains("<span id=\"firstLetter\">C</span><p id=\"content\">Comment by Cleo</p>", html);
            // The img src must be a base64 PNG data URI; decoding it into a Bitmap proves it is a
            // real image, and its size must be 100 by 100.
            var image = Regex.Match(html, "src=\"data:image/png;base64,([^\"]*)\"").Groups[1].Value;
            using var bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(image)));
            Assert.Equal(new Size(100, 100), bitmap.Size);
        }

        [Fact]
        public async Task CommentCountKeepsTheLastComments()
        {
            // Count = 2 keeps the last two of the three comments in their stored order, so the
            // comment stored first is dropped.
            var html = await Razor.Render(new UnorderedListTagHelper(await Cache(), Blog.Accounts()) { ParentName = "comment", Count = 2 }, "ul", "<li ds-name></li>");

            Assert.Equal("<ul><li ds-name>Cleo</li>" + Environment.NewLine + "<li ds-name>Ann</li>" + Environment.NewLine + "</ul>", html);
        }

        [Fact]
        public async Task PaginationLinksEachPageOfTheLabel()
        {
            var cache = await Cache(1, 2);
            // With pages 1 and 2, each link is /{label}/page/{n}, for example /Travel/page/2, and
            // pageindex shows n.
            var html = await Razor.Render(new Pagination(cache), "pagination", "<a id=\"link\"><span id=\"pageindex\"></span></a>");

            Assert.Equal("<a id=\"link\" href=\"/Travel/page/1\"><span id=\"pageindex\">1</span></a>" + Environment.NewLine +
                "<a id=\"link\" href=\"/Travel/page/2\"><span id=\"pageindex\">2</span></a>" + Environment.NewLine, html);

            html = await Razor.Render(new DivTagHelper(cache, Blog.Accounts()) { ParentName = "pagination" }, "div", "<a ds-link><span ds-page-index></span></a>");

            Assert.Equal("<div><a ds-link href=\"/Travel/page/1\"><span ds-page-index>1</span></a>" + Environment.NewLine +
                "<a ds-link href=\"/Travel/page/2\"><span ds-page-index>2</span></a>" + Environment.NewLine + "</div>", html);
        }

        [Fact]
        public async Task OnePageGivesNoPagination()
        {
            // A single page number must give no pagination: the id helper outputs an empty string,
            // while the ul helper still outputs an empty ul element.
            var cache = await Cache(1);

            Assert.Equal(string.Empty, await Razor.Render(new Pagination(cache), "pagination", "<a id=\"link\"></a>"));
            Assert.Equal("<ul></ul>", await Razor.Render(new UnorderedListTagHelper(cache, Blog.Accounts()) { ParentName = "pagination" }, "ul", "<li ds-link></li>"));
        }
    }
}
