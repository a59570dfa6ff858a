/*
 * Renders a single blog post into a template supplied as the element's child markup. The post
 * comes from the label returned by the injected widget cache. The child content is parsed into an
 * HtmlDocument, and placeholder elements are filled with the title, label name, body, author,
 * dates, post id and comment count. Link targets are built from the label name, title and id. The
 * wrapper tag is dropped so only the filled template is written, and any failure while filling
 * yields empty output.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace HtmlTagHelper
{
    [HtmlTargetElement("singlepost", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class SinglePost : TagHelper
    {
        public IWidgetMemoryCache WidgetMemoryCache;
        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        /// <summary>
        /// Blocks on GetLabel each time it is read, so every access fetches the label from the
        /// cache again.
        /// </summary>
        Label Label => WidgetMemoryCache.GetLabel().Result;

        public SinglePost(IWidgetMemoryCache widgetMemoryCache) => WidgetMemoryCache = widgetMemoryCache;
        //this is for Tag Helper
        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("singlepost", StringComparison.OrdinalIgnoreCase))
            {
                // Clearing the tag name drops the singlepost wrapper even when the label is
                // missing or an exception occurs, leaving only the content.
                output.TagName = string.Empty;
                var label = Label;
                string Content = string.Empty;
                try
                {
                    if (Label != null)
                    {
                        // Passing true reuses a cached child result if the child content was
                        // already rendered.
                        var childContent = await output.GetChildContentAsync(true);
                        var children = childContent.GetContent();
                        var CommentCount = WidgetMemoryCache.GetCommentCount().Result;
                        var Document = HtmlDocument.CreateFromHtmlContent(children, true);
                        // The first URL found in the post body becomes the image; when there is
                        // none, the fallback on the next statement is used.
                        var ImageUrl = HtmlDocument.CreateFromHtmlContent(label.Post.Content, false).GetAllUrls()?.FirstOrDefault();

                        Document.ReplaceContentById("title", label.Post.Title);
                        Document.ReplaceContentById("name", label.Name);
                        Document.ReplaceContentById("content", label.Post.Content);
                        // The fallback image is a 1000 by 1000 picture of the title's first
                        // character in black monospace, handed to ConvertToImageBase64 so it can
                        // sit directly in src.
                        Document.SetAttribute("image", "src", ImageUrl ?? (ImageExtension.CreateImageText(label.Post.Title.FirstOrDefault().ToString(), 1000, 1000, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0f, 0f), 1200f).ToArray()).ConvertToImageBase64());
                        // Each link slot gets the same path: the label name and the title passed
                        // through StringLength(50) are each URL-encoded, joined with the post id,
                        // and the whole is path-encoded; a label News, a shortened title "Hello
                        // World" and id 42 give /News/Hello+World/42.
                        Document.SetAttribute("link", "href",
                       HttpUtility.UrlPathEncode("/" + HttpUtility.UrlEncode(label.Name) + "/" + HttpUtility.UrlEncode(label.Post.Title.StringLength(50)) + "/" + label.Post.PostId));
                        Document.SetAttribute("link1", "href",
                       HttpUtility.UrlPathEncode("/" + HttpUtility.UrlEncode(label.Name) + "/" + HttpUtility.UrlEncode(label.Post.Title.StringLength(50)) + "/" + label.Post.PostId));
                        Document.SetAttribute("link2", "href",
                       HttpUtility.UrlPathEncode("/" + HttpUtility.UrlEncode(label.Name) + "/" + HttpUtility.UrlEncode(label.Post.Title.StringLength(50)) + "/" + label.Post.PostId));
                        Document.SetAttribute("link3", "href",
                       HttpUtility.UrlPathEncode("/" + HttpUtility.UrlEncode(label.Name) + "/" + HttpUtility.UrlEncode(label.Post.Title.StringLength(50)) + "/" + label.Post.PostId));
                        Document.SetAttribute("link4", "href",
                       HttpUtility.UrlPathEncode("/" + HttpUtility.UrlEncode(label.Name) + "/" + HttpUtility.UrlEncode(label.Post.Title.StringLength(50)) + "/" + label.Post.PostId));

                        Document.ReplaceContentById("author", label.Post.Author);
                        Document.ReplaceContentById("date", label.Post.PostedDate.ToLongDateString());
                        Document.ReplaceContentById("firstletter", label.Post.Title?.FirstOrDefault().ToString());
                        Document.ReplaceContentById("id", label.Post.PostId);
                        // The id slot gets the post id both as its text and as its value
                        // attribute, so a form field placed there carries it.
                        Document.SetAttribute("id", "value", label.Post.PostId);
                        Document.ReplaceContentById("commentcount", CommentCount.ToString());

                        // Social links keep whatever href the template already has and append the
                        // post path to it, so a share prefix in the template is completed with the
                        // post address; with no href, the value read is null and only the path
                        // remains.
                        Document.SetAttribute("sociallink", "href",
                       Document.GetAttributeValue("sociallink", "href", null) + HttpUtility.UrlPathEncode("/" + HttpUtility.UrlEncode(label.Name) + "/" + HttpUtility.UrlEncode(label.Post.Title.StringLength(50)) + "/" + label.Post.PostId));
                        Document.SetAttribute("sociallink1", "href", Document.GetAttributeValue("sociallink1", "href", null) + HttpUtility.UrlPathEncode("/" + HttpUtility.UrlEncode(label.Name) +
                        "/" + HttpUtility.UrlEncode(label.Post.Title.StringLength(50)) + "/" + label.Post.PostId));
                        Document.SetAttribute("sociallink2", "href", Document.GetAttributeValue("sociallink2", "href", null) + HttpUtility.UrlPathEncode("/" + HttpUtility.UrlEncode(label.Name) +
                        "/" + HttpUtility.UrlEncode(label.Post.Title.StringLength(50)) + "/" + label.Post.PostId));
                        Document.SetAttribute("sociallink3", "href", Document.GetAttributeValue("sociallink3", "href", null) + HttpUtility.UrlPathEncode("/" + HttpUtility.UrlEncode(label.Name) +
                        "/" + HttpUtility.UrlEncode(label.Post.Title.StringLength(50)) + "/" + label.Post.PostId));
                        Document.SetAttribute("sociallink4", "href", Document.GetAttributeValue("sociallink4", "href", null) + HttpUtility.UrlPathEncode("/" + HttpUtility.UrlEncode(label.Name) +
                        "/" + HttpUtility.UrlEncode(label.Post.Title.StringLength(50)) + "/" + label.Post.PostId));

                        Document.ReplaceContentById("time", label.Post.PostedDate.GetCurrentTimeString(DateTime.Now));

                        // Quoted placeholders in the final markup are swapped as plain text:
                        // "#name" becomes the label name and "##name" becomes # plus the name, so
                        // a label Tech gives Tech and #Tech.
                        Content = Document.HtmlString.Replace("\"#name\"", "\"" + label.Name + "\"").Replace("\"##name\"", "\"#" + label.Name + "\"");
                    }
                }
                catch
                {
                    // Any exception from the cache or the document methods discards the partial
                    // work and renders nothing.
                    Content = string.Empty;
                }

                var htmlResult = new HtmlString(Content);

                output.Content.SetHtmlContent(htmlResult);
            }
        }
    }
}
