/*
 * Implements IWidgetMemoryCache over an injected IMemoryCacheData, giving each Add/Get pair one
 * fixed string key. Every Add blocks on the store's Add with Wait() and then returns a completed
 * task. Every Get blocks on the store's Get<T> through .Result and wraps the value in a completed
 * task, so all methods finish synchronously on the calling thread. A Get returns what the matching
 * Add stored only if both use the identical key string and type argument.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Interface;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    public class WidgetMemoryCache : IWidgetMemoryCache
    {
        /// <summary>
        /// The only state: all keys live in this store, so any other code using the same store and
        /// key strings sees and changes the same values.
        /// </summary>
        private IMemoryCacheData MemoryCacheData;
        public WidgetMemoryCache(IMemoryCacheData memoryCacheData)
        {
            MemoryCacheData = memoryCacheData;
        }
        public Task AddComment(Comment Comment)
        {
            // Wait() blocks until the store finishes, and a failure surfaces here as an
            // AggregateException rather than in the returned task.
            MemoryCacheData.Add("_CommentKey", Comment).Wait();
            return Task.CompletedTask;
        }

        public Task AddCommentCount(int count)
        {
            // Stored as an int so that GetCommentCount can read it back with Get<int>.
            MemoryCacheData.Add("_CommentCountKey", count).Wait();
            return Task.CompletedTask;
        }

        public Task AddCommentData(IEnumerable<ViewComment> CommentData)
        {
            // The key is spelled "_CommntDataKey", and GetCommentData uses the same spelling;
            // changing only one side would break the round trip.
            MemoryCacheData.Add("_CommntDataKey", CommentData).Wait();
            return Task.CompletedTask;
        }

        public Task AddDescription(string Description)
        {
            MemoryCacheData.Add("_DescriptionKey", Description).Wait();
            return Task.CompletedTask;
        }

        public Task AddKeyword(string Keywords)
        {
            MemoryCacheData.Add("_KeywordKey", Keywords).Wait();
            return Task.CompletedTask;
        }

        public Task AddLabel(Label label)
        {
            // Label and label name use different keys, so storing one leaves the other untouched.
            MemoryCacheData.Add("_WidgetLabelKey", label).Wait();
            return Task.CompletedTask;
        }

        public Task AddLabelName(string LabelName)
        {
            MemoryCacheData.Add("_LabelNameKey", LabelName).Wait();
            return Task.CompletedTask;
        }

        public Task AddLayout(LordetixTechnologies.BloggerDotCore.Layout Layout)
        {
            MemoryCacheData.Add("_LayoutKey", Layout).Wait();
            return Task.CompletedTask;
        }

        public Task AddPage(Page Page)
        {
            MemoryCacheData.Add("_PageKey", Page).Wait();
            return Task.CompletedTask;
        }

        public Task AddPageData(IEnumerable<ViewPage> PageData)
        {
            MemoryCacheData.Add("_PageDataKey", PageData).Wait();
            return Task.CompletedTask;
        }

        public Task AddPagination(IEnumerable<int> Pagination)
        {
            MemoryCacheData.Add("_PaginationKey", Pagination).Wait();
            return Task.CompletedTask;
        }

        public Task AddPostBody(IEnumerable<ViewPost> PostBody)
        {
            // "_PostBodykey" ends in a lowercase k and must match the key in GetPostBody character
            // for character.
            MemoryCacheData.Add("_PostBodykey", PostBody).Wait();
            return Task.CompletedTask;
        }

        public Task AddPostData(IEnumerable<ViewPost> PostData)
        {
            // Post data and post body share a type but are kept under separate keys, so both lists
            // can be held at once.
            MemoryCacheData.Add("_WidgetPostDataKey", PostData).Wait();
            return Task.CompletedTask;
        }

        public Task AddPostId(string PostId)
        {
            MemoryCacheData.Add("_PostIdKey", PostId).Wait();
            return Task.CompletedTask;
        }

        public Task AddTitle(string Title)
        {
            MemoryCacheData.Add("_TitleKey", Title).Wait();
            return Task.CompletedTask;
        }

        public Task AddToken(string token)
        {
            MemoryCacheData.Add("_ForgeryTokenKey", token).Wait();
            return Task.CompletedTask;
        }

        public Task AddUserName(string UserName)
        {
            MemoryCacheData.Add("_UserNameKey", UserName).Wait();
            return Task.CompletedTask;
        }

        public Task AddWidgets(IEnumerable<LordetixTechnologies.BloggerDotCore.Widget> Widgets)
        {
            // Stored as the same IEnumerable type that GetWidget requests, which the typed Get<T>
            // read relies on.
            MemoryCacheData.Add("_WidgetKey", Widgets).Wait();
            return Task.CompletedTask;
        }

        public Task<Comment> GetComment()
        {
            // .Result blocks until the store returns, so the completed task from Task.FromResult
            // gives callers nothing to await asynchronously.
            var comment = MemoryCacheData.Get<Comment>("_CommentKey");
            return Task.FromResult(comment.Result);
        }

        public Task<int> GetCommentCount()
        {
            var commentCount = MemoryCacheData.Get<int>("_CommentCountKey");
            return Task.FromResult(commentCount.Result);
        }

        public Task<IEnumerable<ViewComment>> GetCommentData()
        {
            var commentData = MemoryCacheData.Get<IEnumerable<ViewComment>>("_CommntDataKey");
            return Task.FromResult(commentData.Result);
        }

        public Task<string> GetDescription()
        {
            var desc = MemoryCacheData.Get<string>("_DescriptionKey");
            return Task.FromResult(desc.Result);
        }

        public Task<string> GetKeyword()
        {
            var keywords = MemoryCacheData.Get<string>("_KeywordKey");
            return Task.FromResult(keywords.Result);
        }

        public Task<Label> GetLabel()
        {
            // Reads "_WidgetLabelKey", the key AddLabel writes, not the label name key.
            var label = MemoryCacheData.Get<Label>("_WidgetLabelKey");
            return Task.FromResult(label.Result);
        }

        public Task<string> GetLabelName()
        {
            var labelName = MemoryCacheData.Get<string>("_LabelNameKey");
            return Task.FromResult(labelName.Result);
        }

        public Task<LordetixTechnologies.BloggerDotCore.Layout> GetLayout()
        {
            var layout = MemoryCacheData.Get<LordetixTechnologies.BloggerDotCore.Layout>("_LayoutKey");
            return Task.FromResult(layout.Result);
        }

        public Task<Page> GetPage()
        {
            // Returns the single Page stored by AddPage, kept apart from the ViewPage list under
            // "_PageDataKey".
            var page = MemoryCacheData.Get<Page>("_PageKey");
            return Task.FromResult(page.Result);
        }

        public Task<IEnumerable<ViewPage>> GetPageData()
        {
            var pageData = MemoryCacheData.Get<IEnumerable<ViewPage>>("_PageDataKey");
            return Task.FromResult(pageData.Result);
        }

        public Task<IEnumerable<int>> GetPagination()
        {
            var pagination = MemoryCacheData.Get<IEnumerable<int>>("_PaginationKey");
            return Task.FromResult(pagination.Result);
        }

        public Task<IEnumerable<ViewPost>> GetPostBody()
        {
            // Same lowercase-k key as AddPostBody.
            var postBody = MemoryCacheData.Get<IEnumerable<ViewPost>>("_PostBodykey");
            return Task.FromResult(postBody.Result);
        }

        public Task<IEnumerable<ViewPost>> GetPostData()
        {
            // Reads the post data list, not the post body list stored by AddPostBody.
            var postData = MemoryCacheData.Get<IEnumerable<ViewPost>>("_WidgetPostDataKey");
            return Task.FromResult(postData.Result);
        }

        public Task<string> GetPostId()
        {
            var postId = MemoryCacheData.Get<string>("_PostIdKey");
            return Task.FromResult(postId.Result);
        }

        public Task<string> GetTitle()
        {
            var title = MemoryCacheData.Get<string>("_TitleKey");
            return Task.FromResult(title.Result);
        }

        public Task<string> GetToken()
        {
            var token = MemoryCacheData.Get<string>("_ForgeryTokenKey");
            return Task.FromResult(token.Result);
        }

        public Task<string> GetUserName()
        {
            var userName = MemoryCacheData.Get<string>("_UserNameKey");
            return Task.FromResult(userName.Result);
        }

        public Task<IEnumerable<LordetixTechnologies.BloggerDotCore.Widget>> GetWidget()
        {
            // Uses the same "_WidgetKey" as AddWidgets despite the singular method name.
            var widget = MemoryCacheData.Get<IEnumerable<LordetixTechnologies.BloggerDotCore.Widget>>("_WidgetKey");
            return Task.FromResult(widget.Result);
        }
    }
}
