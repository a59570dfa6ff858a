/*
 * Renders a posttypes element by repeating its inner markup for cached posts whose Name matches
 * ds-type, or for a single one chosen by ds-index. Posts are read from the widget cache, filtered
 * by type, capped by ds-count and then narrowed by ds-label-exclude. Each post is passed to
 * BlogBody.DocumentTag with a parsed copy of the child markup and the title and content length
 * settings. The returned HTML fragments replace the element, whose tag and attributes are dropped.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("posttypes", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class PostTypes : TagHelper
    {
        /// <summary>
        /// Set by the constructor; Labels reads post data from it on every access and blocks on the
        /// task.
        /// </summary>
        public IWidgetMemoryCache WidgetMemoryCache;

        [HtmlAttributeName("widget")]
        public string Widget { get; set; }
        [HtmlAttributeName("ds-index")]
        public int? Index { get; set; }
        [HtmlAttributeName("ds-count")]
        public int? Count { get; set; }
        [HtmlAttributeName("ds-type")]
        public string Type { get; set; }
        [HtmlAttributeName("ds-title-length")]
        public int? TitleLength { get; set; }
        [HtmlAttributeName("ds-content-length")]
        public int? ContentLength { get; set; }

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }
        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }
        [HtmlAttributeName("ds-label-exclude")]
        public string Exclude { get; set; }

        public PostTypes(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        /// <summary>
        /// Null when the cache has no post data; otherwise the posts whose Name equals Type
        /// ignoring case, then the first Count of those. A null Type matches no post, and a Count
        /// of zero or less gives an empty sequence.
        /// </summary>
        private IEnumerable<ViewPost> Labels => WidgetMemoryCache.GetPostData().Result == null ? null : !Count.HasValue ? WidgetMemoryCache.GetPostData().Result.Where(x => x.Name.Equals(Type, StringComparison.OrdinalIgnoreCase)) : WidgetMemoryCache.GetPostData().Result.Where(x => x.Name.Equals(Type, StringComparison.OrdinalIgnoreCase)).Take(Count.Value);

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {

            if (context.TagName.Equals("posttypes", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;
                var htmlBuilder = new StringBuilder();

                TagHelperContent childContent = await output.GetChildContentAsync(true);
                var children = childContent.GetContent();
                var Document = HtmlDocument.CreateFromHtmlContent(children, true);
                // When ds-label-exclude is set, the exclusion result is used, falling back to
                // Labels if it is null. As in Labels, the ds-count cap is applied before
                // exclusion.
                IEnumerable<ViewPost> NewLabels = !string.IsNullOrEmpty(Exclude) ? ExcludeLabelName(Exclude) ?? Labels : Labels;
                string result = string.Empty;
                try
                {
                    if (NewLabels != null && NewLabels.Count() > 0)
                    {
                        switch (Index)
                        {
                            case null:
                                foreach (ViewPost label in NewLabels)
                                {
                                    // A fresh parse for each post hands BlogBody.DocumentTag an
                                    // unedited copy of the markup every time.
                                    result = BlogBody.DocumentTag(HtmlDocument.CreateFromHtmlContent(children, true), label, TitleLength, ContentLength);
                                    htmlBuilder.AppendLine(result);
                                }
                                break;
                            default:
                                ViewPost[] labelArray = NewLabels.ToArray();
                                // Zero-based index into the filtered list; an out-of-range index
                                // throws, and the catch leaves the output without this entry.
                                result = BlogBody.DocumentTag(Document, labelArray[Index.Value], TitleLength, ContentLength);
                                htmlBuilder.AppendLine(result);
                                break;
                        }
                    }
                }
                catch
                {
                    // Failures produce empty content; lines appended before the failure remain.
                    htmlBuilder.AppendLine(string.Empty);
                }

                IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);
                output.Attributes.Clear();
            }

        }

        private IEnumerable<ViewPost> ExcludeLabelName(string LabelName)
        {
            // "Draft, Old" becomes ["draft","old"], compared against each post Name lower-cased,
            // so matching ignores case.
            var LabelNames = LabelName.ToLower().Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return Labels?.Where(x => !LabelNames.Contains(x.Name.ToLower()));
        }
    }
}
