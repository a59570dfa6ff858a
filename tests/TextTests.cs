/*
 * Checks that the text tag helpers replace an element's content with the site title or user name
 * stored in a cache from Razor.NewCache. Each test fills the cache first, awaiting every Add call.
 * It then renders helpers through Razor.Render with a tag name and, for most, "old" as the
 * element's existing content, and compares the exact HTML produced.
 */
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    public class TextTests
    {
        [Fact]
        public async Task SiteNameAndUserNameFillTheirElements()
        {
            var cache = Razor.NewCache();
            await cache.AddTitle("Lake Notes");
            await cache.AddUserName("ann");

            // SiteName writes the bare title with no surrounding element, while title keeps its
            // tag and swaps "old" for the cached title.
            Assert.Equal("Lake Notes", await Razor.Render(new SiteName(cache), "sitename"));
            Assert.Equal("<title>Lake Notes</title>", await Razor.Render(new title(cache), "title", "old"));
            // For Span and the other element helpers, the property that is assigned, SiteName or
            // UserName, picks the cached value that replaces "old"; the same Span type gives the
            // title here and "ann" on the next line.
            Assert.Equal("<span>Lake Notes</span>", await Razor.Render(new Span(cache) { SiteName = "" }, "span", "old"));
            Assert.Equal("<span>ann</span>", await Razor.Render(new Span(cache) { UserName = "" }, "span", "old"));
            Assert.Equal("<p>Lake Notes</p>", await Razor.Render(new ParagraphInfo(cache) { SiteName = "" }, "p", "old"));
            Assert.Equal("<i>ann</i>", await Razor.Render(new Italic(cache) { UserName = "" }, "i", "old"));
            Assert.Equal("<h1>Lake Notes</h1>", await Razor.Render(new HeadingOneTagHelper(cache) { SiteName = "" }, "h1", "old"));
            Assert.Equal("<h2>ann</h2>", await Razor.Render(new HeadingTwoTagHelper(cache) { UserName = "" }, "h2", "old"));
            Assert.Equal("<h3>Lake Notes</h3>", await Razor.Render(new HeadingThree(cache) { SiteName = "" }, "h3", "old"));
            Assert.Equal("<h4>ann</h4>", await Razor.Render(new HeadingFour(cache) { UserName = "" }, "h4", "old"));
            Assert.Equal("<h5>Lake Notes</h5>", await Razor.Render(new HeadingFive(cache) { SiteName = "" }, "h5", "old"));
            Assert.Equal("<h6>ann</h6>", await Razor.Render(new HeadingSix(cache) { UserName = "" }, "h6", "old"));
        }

        [Fact]
        public async Task SiteTitleWithMarkupIsShownAsText()
        {
            var cache = Razor.NewCache();
            await cache.AddTitle("<b>Lake</b> Notes");
            // The expected text is the title with its angle brackets HTML-encoded, so cached
            // markup must come out as visible text rather than tags.
            const string text = "&lt;b&gt;Lake&lt;/b&gt; Notes";

            Assert.Equal($"<h1>{text}</h1>", await Razor.Render(new HeadingOneTagHelper(cache) { SiteName = "" }, "h1", "old"));
            Assert.Equal($"<h2>{text}</h2>", await Razor.Render(new HeadingTwoTagHelper(cache) { SiteName = "" }, "h2", "old"));
            Assert.Equal($"<span>{text}</span>", await Razor.Render(new Span(cache) { SiteName = "" }, "span", "old"));
            Assert.Equal(text, await Razor.Render(new SiteName(cache), "sitename"));
            Assert.Equal($"<title>{text}</title>", await Razor.Render(new title(cache), "title", "old"));
        }

        [Fact]
        public async Task ElementWithoutEitherAttributeKeepsItsOwnText()
        {
            var cache = Razor.NewCache();
            await cache.AddTitle("Lake Notes");

            // With neither property assigned, "old" stays even though a title is in the cache.
            Assert.Equal("<h1>old</h1>", await Razor.Render(new HeadingOneTagHelper(cache), "h1", "old"));
            Assert.Equal("<span>old</span>", await Razor.Render(new Span(cache), "span", "old"));
        }
    }
}
