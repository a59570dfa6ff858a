/*
 * Renders the child markup of a multiplecomments element once per cached comment, or once for a
 * single comment picked by ds-index, and writes the result in place of the element. ProcessAsync
 * reads the template from the child content and pulls comments through the Comments property. That
 * property queries the injected IWidgetMemoryCache each time it is read. Each comment is handed to
 * DocumentTag, which fills the template's elements by id. Exceptions raised inside the rendering
 * step are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.ComponentModel;
using LordetixTechnologies.Extension;
using LordetixTechnologies.BloggerDotCore;
using Microsoft.Extensions.Caching.Memory;

namespace HtmlTagHelper
{
    [HtmlTargetElement("multiplecomments", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class MultipleComments : TagHelper
    {
        [HtmlAttributeName("ds-index")]
        public int? Index { get; set; }

        [HtmlAttributeName("ds-count")]
        public int? Count { get; set; }

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }
        /// <summary>
        /// Cache supplied through the constructor; every read of Comments calls its GetCommentData
        /// and blocks on Result.
        /// </summary>
        public IWidgetMemoryCache WidgetMemoryCache;
        public MultipleComments(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        /// <summary>
        /// Yields null when the cache has no data, and all comments when ds-count is absent.
        /// Otherwise it keeps only the last Count items: with 10 comments and Count 3, the items at
        /// positions 7, 8 and 9. A Count of zero or less gives an empty sequence, which renders
        /// nothing.
        /// </summary>
        public IEnumerable<LordetixTechnologies.BloggerDotCore.ViewComment> Comments
        {
            get
            {
                if (WidgetMemoryCache.GetCommentData().Result == null)
                    return null;
                else if (!Count.HasValue)
                    return WidgetMemoryCache.GetCommentData().Result;
                else
                    return WidgetMemoryCache.GetCommentData().Result.TakeLast(Count.Value);
            }
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("multiplecomments", System.StringComparison.OrdinalIgnoreCase))
            {
                // Clearing TagName stops the multiplecomments element itself from being written,
                // leaving only the generated content.
                output.TagName = string.Empty;
                StringBuilder htmlBuilder = new StringBuilder();
                var childContent = await output.GetChildContentAsync();
                var children = childContent.GetContent();
                HtmlDocument Document = HtmlDocument.CreateFromHtmlContent(children);
                string result = string.Empty;
                try
                {
                    // Each use of Comments here and below re-reads the cache, so the sequence is
                    // fetched several times per render.
                    if (Comments != null && Comments.Count() > 0)
                    {
                        switch (Index)
                        {
                            case null:
                                foreach (var comment in Comments)
                                {
                                    result = DocumentTag(Document, comment);
                                    htmlBuilder.AppendLine(result);
                                }
                                break;
                            default:
                                var CommentArray = Comments.ToArray();
                                // Index counts into the trimmed sequence, so with Count 3 an Index
                                // of 0 picks the third-last comment overall. An index outside the
                                // range throws and lands in the catch.
                                result = DocumentTag(Document, CommentArray[Index.Value]);
                                htmlBuilder.AppendLine(result);
                                break;
                        }
                    }
                }
                catch
                {
                    // Any failure appends only a blank line; comments already appended by the loop
                    // stay in the output.
                    htmlBuilder.AppendLine(string.Empty);
                }
                IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);
                output.Attributes.Clear();
            }
        }

        /// <summary>
        /// Writes one comment's fields into the template by element id and returns the document's
        /// resulting HTML. The image source is a picture generated from NameFirstLetter and passed
        /// through ConvertToImageBase64. The time element gets a relative string computed from
        /// comment.Date against the local clock.
        /// </summary>
        private string DocumentTag(HtmlDocument Document, LordetixTechnologies.BloggerDotCore.ViewComment comment)
        {
            Document.ReplaceContentById("name", comment.Name);
            Document.ReplaceContentById("content", comment.Content);
            Document.ReplaceContentById("date", comment.FormattedDate);
            Document.ReplaceContentById("firstLetter", comment.NameFirstLetter);
            Document.ReplaceContentById("id", comment.CommentId);
            Document.SetAttribute("id", "value", comment.CommentId);
            Document.SetAttribute("image", "src", ImageExtension.CreateImageText(comment.NameFirstLetter, 100, 100, FontFamily.GenericMonospace, Color.Black, FontStyle.Italic, new PointF(0f, 0f), 100f, null).ToArray().ConvertToImageBase64());
            Document.ReplaceContentById("time", HtmlStringExtension.GetCurrentTimeString(comment.Date, DateTime.Now));
            return Document.HtmlString;
        }
    }
}
