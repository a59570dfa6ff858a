/*
 * Serves the site root: it copies the request's BlogData and a new antiforgery token into the
 * widget cache, then renders the view.
 */
using HtmlTagHelper;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Example.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Does the site's part: stores the page's data in the per-request cache, then renders the
        /// theme, whose tag helpers read it back.
        /// </summary>
        [HttpGet("/")]
        public async Task<IActionResult> Index([FromServices] BlogData blog, [FromServices] IWidgetMemoryCache cache, [FromServices] IAntiforgery antiforgery)
        {
            // Users and Files are not cached here; they reach the helpers through AccountService
            // and AdminFiles.
            await cache.AddTitle(blog.Title);
            await cache.AddUserName(blog.UserName);
            await cache.AddKeyword(blog.Keywords);
            await cache.AddDescription(blog.Description);
            // GetAndStoreTokens issues the antiforgery pair and sets its cookie on the response.
            // The request token cached here is the value the form helper writes into its hidden
            // token input.
            await cache.AddToken(antiforgery.GetAndStoreTokens(HttpContext).RequestToken);
            await cache.AddLabelName(blog.LabelName);
            await cache.AddPostId(blog.PostId);
            await cache.AddCommentCount(blog.CommentCount);
            await cache.AddPagination(blog.Pagination);
            await cache.AddPostData(blog.Posts);
            await cache.AddPostBody(blog.Body);
            await cache.AddLabel(blog.Label);
            await cache.AddPage(blog.Page);
            await cache.AddPageData(blog.Pages);
            await cache.AddCommentData(blog.Comments);
            await cache.AddLayout(blog.Layout);
            await cache.AddWidgets(blog.Widgets);
            // View() with no name renders the view that matches the action, Index.
            return View();
        }
    }
}
