/*
 * Renders numbered pagination links for the current label by repeating the element's inner markup
 * once for each page index held in the widget cache. The child markup is parsed once. For each
 * index the pageindex text and the link href are rewritten, and the serialized HTML is appended.
 * The combined lines replace the pagination element, with no wrapper tag.
 */
using LordetixTechnologies.Extension;
using System;
using System.ComponentModel;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.AspNetCore.Html;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace HtmlTagHelper
{
    [HtmlTargetElement("pagination", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Pagination : TagHelper
    {
        public IWidgetMemoryCache WidgetMemoryCache;

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }
        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        /// <summary>
        /// Reads the cached page indexes on every access and blocks on the task; ProcessAsync reads
        /// it several times.
        /// </summary>
        public IEnumerable<int>CurrentPagination => WidgetMemoryCache.GetPagination().Result;

        public Pagination(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("pagination", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;
                var htmlBuilder = new StringBuilder();

                TagHelperContent childContent = await output.GetChildContentAsync(true);
                var children = childContent.GetContent();
                var Document = HtmlDocument.CreateFromHtmlContent(children, true);
                try
                {
                    if(CurrentPagination.Any())
                    {
                        var labelName = await WidgetMemoryCache.GetLabelName();
                        // Links render only when there are at least two pages; a single page
                        // produces empty output.
                        if(CurrentPagination.Count() > 1)
                        {
                            foreach(var pageIndex in CurrentPagination)
                            {
                                Document.ReplaceContentById("pageindex", $"{pageIndex}");
                                // For label "news" and index 2 the href is /news/page/2, with the
                                // label and the index each URL-encoded.
                                Document.SetAttribute("link", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(labelName)}/page/{HttpUtility.UrlEncode($"{pageIndex}")}"));
                                // The same document is reused, so each pass sets the index and
                                // link again before it is serialized.
                                htmlBuilder.AppendLine(Document.HtmlString);
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure yields empty content in place of an error; lines already
                    // appended stay.
                    htmlBuilder.AppendLine(string.Empty);
                }

                IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);
                output.Attributes.Clear();
            }
        }
    }
}
