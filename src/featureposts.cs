/*
 * Repeats a featureposts template once per cached post, or renders it for one post picked by
 * position. Labels reads the cached posts, sorts them by Name descending and caps them at Count.
 * ExcludeLabelName filters that list by a comma-separated set of names. ProcessAsync renders each
 * chosen post through BlogBody.DocumentTag and emits the results without a wrapper tag or
 * attributes. Any failure while rendering yields empty content.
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
    [HtmlTargetElement("featureposts", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class FeaturePosts : TagHelper
    {
        public IWidgetMemoryCache WidgetMemoryCache;
        [HtmlAttributeName("widget")]
        public string Widget { get; set; }
        [HtmlAttributeName("ds-index")]
        public int? Index { get; set; }
        [HtmlAttributeName("ds-count")]
        public int? Count { get; set; }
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
        public FeaturePosts(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }
        /// <summary>
        /// Returns null when the cache has no post data; a Count of 3 keeps the first three posts
        /// in descending Name order.
        /// </summary>
        public IEnumerable<ViewPost> Labels
        {
            get
            {
                return WidgetMemoryCache.GetPostData().Result != null ?
                       (Count.HasValue ? WidgetMemoryCache.GetPostData()
                       .Result.OrderByDescending(x => x.Name).Take(Count.Value) : WidgetMemoryCache.GetPostData().Result.OrderByDescending(x => x.Name)) : null;
            }
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            // The tag name is cleared before the element check, so the wrapper element itself is
            // never emitted.
            output.TagName = string.Empty;
            StringBuilder htmlBuilder = new StringBuilder();
            if (context.TagName.Equals("featureposts", StringComparison.OrdinalIgnoreCase))
            {
                TagHelperContent childContent = await output.GetChildContentAsync();
                string children = childContent.GetContent();
                HtmlDocument Document = HtmlDocument.CreateFromHtmlContent(children);

                //Get all post details which gets excluded with labelname
                IEnumerable<ViewPost> NewLabels = !string.IsNullOrEmpty(Exclude) ?  ExcludeLabelName(Exclude) ?? Labels : Labels;

                string result = string.Empty;
                try
                {
                    // A null or empty post list leaves htmlBuilder empty, so the element renders
                    // nothing.
                    if (NewLabels != null && NewLabels.Count() > 0)
                    {
                        switch (Index)
                        {
                            case null:

                                // Each post is rendered from a newly parsed copy of the child
                                // markup, while the Index branch uses the single Document parsed
                                // above.
                                foreach (ViewPost label in NewLabels)
                                {
                                    result = BlogBody.DocumentTag(HtmlDocument.CreateFromHtmlContent(children), label, TitleLength, ContentLength);
                                    htmlBuilder.AppendLine(result);
                                }
                                break;

                            default:

                                // Index is a zero-based position in the filtered, sorted list; an
                                // index past the end throws and falls to the catch.
                                var labelArray = NewLabels.ToArray();
                                result = BlogBody.DocumentTag(Document, labelArray[Index.Value], TitleLength, ContentLength);
                                htmlBuilder.AppendLine(result);
                                break;
                        }

                    }
                }
                catch
                {
                    // Any failure discards nothing already built but adds only a blank line, so
                    // partial output from earlier posts remains.
                    htmlBuilder.AppendLine(string.Empty);
                }

                var htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);
                output.Attributes.Clear();

            }
        }

        /// <summary>
        /// Returns null when Labels is null; the caller then falls back to Labels, which is also
        /// null.
        /// </summary>
        private IEnumerable<ViewPost> ExcludeLabelName(string LabelName)
        {
            // Case-insensitive match: "News, Tech" becomes "news" and "tech", so a post named
            // "TECH" is dropped; empty entries from stray commas are removed.
            var LabelNames = LabelName.ToLower().Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return Labels?.Where(x => !LabelNames.Contains(x.Name.ToLower()));
        }
    }
}
