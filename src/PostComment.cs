/*
 * Turns the child markup of a postcomment element into a comment form that posts to
 * /home/postcomment. Elements are found by id. The form gets action and method, and the name and
 * content fields get form names and required flags. A hidden PostId input carrying the cached post
 * id is appended to the form. When the cache holds a user name, the name field is prefilled with
 * it and made read-only.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [Obsolete("Use form tag and set ds-action to comment")]
    [HtmlTargetElement("postcomment", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class PostComment : TagHelper
    {
        /// <summary>
        /// Endpoint the rendered form posts to; the fields it sends are named Name, Content and
        /// PostId.
        /// </summary>
        private const string Url = "/home/postcomment";

        private IWidgetMemoryCache WidgetMemoryCache;

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }
        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        public PostComment(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("postcomment", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;
                var Content = string.Empty;

                TagHelperContent childContent = await output.GetChildContentAsync(true);
                var postId = await WidgetMemoryCache.GetPostId();
                var UserName = await WidgetMemoryCache.GetUserName();
                var children = childContent.GetContent();
                var Document = HtmlDocument.CreateFromHtmlContent(children, true);
                Document.SetAttribute("form", "action", Url);
                Document.SetAttribute("form", "method", "post");
                // The element with id "name" becomes the Name field, and the element with id
                // "content" below becomes Content.
                Document.SetAttribute("name", "name", "Name");
                Document.SetAttribute("name", "required", "required");
                // With a null or empty cached user name the field stays editable and empty.
                if (!string.IsNullOrEmpty(UserName))
                {
                    Document.SetAttribute("name", "value", UserName);
                    Document.SetAttribute("name", "readonly", "readonly");
                }
                Document.SetAttribute("content", "name", "Content");
                Document.SetAttribute("content", "required", "required");
                // The post id is inlined into a hidden input, so the submitted form carries which
                // post the comment belongs to.
                Document.AppendContentById("form", $"<input type=\"hidden\" name=\"PostId\" id=\"PostId\" value=\"{postId}\"/>");

                Content = Document.HtmlString;

                IHtmlContent htmlResult = new HtmlString(Content);
                output.Content.SetHtmlContent(htmlResult);
                output.Attributes.Clear();
            }
        }
    }
}
