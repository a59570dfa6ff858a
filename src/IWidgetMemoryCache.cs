/*
 * Declares paired Add and Get operations, all returning tasks. Page-rendering code uses them to
 * store one value of each kind and read it back later: label, post and page lists, page, comments,
 * widgets, layout, title, token, pagination and similar. WidgetMemoryCache implements it over a
 * keyed memory cache, and a two-member enum sits alongside.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
   public interface IWidgetMemoryCache
    {
        Task AddLabel(Label label);
        Task<Label> GetLabel();
        Task AddPostData(IEnumerable<ViewPost> PostData);
        Task<IEnumerable<ViewPost>> GetPostData();
        Task AddTitle(string Title);
        Task AddCommentCount(int count);
        Task AddUserName(string UserName);
        Task<string> GetTitle();
        Task<string> GetUserName();
        Task<int> GetCommentCount();
        Task AddKeyword(string Keywords);
        Task<string> GetKeyword();
        Task AddDescription(string Description);
        Task<string> GetDescription();
        Task AddToken(string Token);
       Task<string> GetToken();
        Task AddLabelName(string LabelName);
        Task<string> GetLabelName();
        Task AddPostId(string PostId);
        Task<string> GetPostId();
        Task AddPostBody(IEnumerable<ViewPost> PostBody);
        Task<IEnumerable<ViewPost>> GetPostBody();
        Task AddPagination(IEnumerable<int> Pagination);
        Task<IEnumerable<int>> GetPagination();
        Task AddPageData(IEnumerable<ViewPage> PageData);
        Task<IEnumerable<ViewPage>> GetPageData();
        Task AddPage(Page Page);
        Task<Page> GetPage();
        Task AddCommentData(IEnumerable<ViewComment> CommentData);
        Task<IEnumerable<ViewComment>> GetCommentData();
        Task AddComment(Comment Comment);
        Task<Comment> GetComment();
        Task AddWidgets(IEnumerable<LordetixTechnologies.BloggerDotCore.Widget> Widgets);
        /// <summary>
        /// Reads back what AddWidgets stores; the singular name differs from the plural Add method,
        /// but both address the same value.
        /// </summary>
        Task<IEnumerable<LordetixTechnologies.BloggerDotCore.Widget>> GetWidget();
        Task AddLayout(LordetixTechnologies.BloggerDotCore.Layout Layout);
        Task<LordetixTechnologies.BloggerDotCore.Layout> GetLayout();
    }
   
    /// <summary>
    /// Within namespace HtmlTagHelper, the simple name Type binds to this enum instead of
    /// System.Type, because members of the enclosing namespace outrank using directives.
    /// </summary>
    public enum Type
    {
        Widget,
        None
    }


}
