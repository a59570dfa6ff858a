/*
 * Checks the typed wrappers of IWidgetMemoryCache. Each Add must pair with its own Get under a
 * separate key, and reading a key that was never written must give the type's default.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    public class CacheTests
    {
        [Fact]
        public async Task EachValueAddedReadsBackUnderItsOwnKey()
        {
            var cache = Razor.NewCache();
            var label = new Label();
            var page = new Page();
            // Comment has no members, so the only thing to check is reference identity.
            var comment = new Comment();
            var layout = new LordetixTechnologies.BloggerDotCore.Layout();
            // Post data and post body are separate instances of the same type. Assert.Same can
            // then tell whether their two keys are crossed.
            ViewPost[] postData = { new ViewPost() }, postBody = { new ViewPost() };
            ViewPage[] pageData = { new ViewPage() };
            ViewComment[] commentData = { new ViewComment() };
            // Pagination is a reference too, an int array, so it is checked with Same rather than
            // by its values.
            int[] pagination = { 1, 2 };
            LordetixTechnologies.BloggerDotCore.Widget[] widgets = { new LordetixTechnologies.BloggerDotCore.Widget() };

            // Every key is written before any is read, so an Add that shares or overwrites another
            // key's slot shows up below as a wrong value.
            await cache.AddLabel(label);
            await cache.AddPostData(postData);
            await cache.AddTitle("title");
            await cache.AddCommentCount(3);
            await cache.AddUserName("user");
            await cache.AddKeyword("keyword");
            await cache.AddDescription("description");
            await cache.AddToken("token");
            await cache.AddLabelName("labelname");
            await cache.AddPostId("postid");
            await cache.AddPostBody(postBody);
            await cache.AddPagination(pagination);
            await cache.AddPageData(pageData);
            await cache.AddPage(page);
            await cache.AddCommentData(commentData);
            await cache.AddComment(comment);
            await cache.AddWidgets(widgets);
            await cache.AddLayout(layout);

            // Same checks that the cache returns the very object that was stored. The strings and
            // the boxed int 3 are compared by value instead.
            Assert.Same(label, await cache.GetLabel());
            Assert.Same(postData, await cache.GetPostData());
            Assert.Equal("title", await cache.GetTitle());
            Assert.Equal(3, await cache.GetCommentCount());
            Assert.Equal("user", await cache.GetUserName());
            Assert.Equal("keyword", await cache.GetKeyword());
            Assert.Equal("description", await cache.GetDescription());
            Assert.Equal("token", await cache.GetToken());
            Assert.Equal("labelname", await cache.GetLabelName());
            Assert.Equal("postid", await cache.GetPostId());
            Assert.Same(postBody, await cache.GetPostBody());
            Assert.Same(pagination, await cache.GetPagination());
            Assert.Same(pageData, await cache.GetPageData());
            Assert.Same(page, await cache.GetPage());
            Assert.Same(commentData, await cache.GetCommentData());
            Assert.Same(comment, await cache.GetComment());
            // Widgets are added with AddWidgets and read with GetWidget.
            Assert.Same(widgets, await cache.GetWidget());
            Assert.Same(layout, await cache.GetLayout());
        }

        /// <summary>
        /// Nothing is added, so each Get hits a missing key.
        /// </summary>
        [Fact]
        public async Task ValueNotAddedReadsBackAsDefault()
        {
            var cache = Razor.NewCache();

            // Reference types come back null, and the int count below comes back 0 rather than
            // failing.
            Assert.Null(await cache.GetTitle());
            Assert.Null(await cache.GetLabel());
            Assert.Equal(0, await cache.GetCommentCount());
        }
    }
}
