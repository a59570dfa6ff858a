/*
 * Renders posts from the injected widget cache by filling the tag's child markup once per post
 * with BlogBody.DocumentTag and emitting the joined results in place of the tag. Labels caps the
 * posts at ds-count, ds-label-exclude then drops posts by name, and ds-index narrows the output to
 * one post. Any exception while building the list yields empty output.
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
    [HtmlTargetElement("recentposts", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class RecentPosts : TagHelper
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

        /// <summary>
        /// Fixed per instance at a random value from 0 to 4999, so this helper's position among
        /// others on the same element, lowest Order first, can vary.
        /// </summary>
        public override int Order { get; } = new Random().Next(5000);

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        [HtmlAttributeName("ds-label-exclude")]
        public string Exclude { get; set; }

        public RecentPosts(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        /// <summary>
        /// Reads the cache again on each access. Null data stays null, and ds-count trims with Take
        /// before any exclusion is applied.
        /// </summary>
        private IEnumerable<ViewPost> Labels => WidgetMemoryCache.GetPostData().Result == null ? null : !Count.HasValue ? WidgetMemoryCache.GetPostData().Result : WidgetMemoryCache.GetPostData().Result.Take(Count.Value);

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("recentposts", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;

                StringBuilder htmlBuilder = new StringBuilder();
                // Passing true returns the cached child content if it was already rendered, rather
                // than rendering it again.
                var childContent = await output.GetChildContentAsync(true);
                string children = childContent.GetContent();

                var Document = HtmlDocument.CreateFromHtmlContent(children, true);

                // Exclusion filters the already capped list, so with ds-count 5 and one of those
                // five excluded, only 4 posts render. If Labels is null, both sides are null and
                // nothing renders.
                IEnumerable<ViewPost> NewLabels = !string.IsNullOrEmpty(Exclude) ? ExcludeLabelName(Exclude) ?? Labels : Labels;

                var result = string.Empty;
                try
                {
                    if (NewLabels != null && NewLabels.Count() > 0)
                    {
                        if (Index is null)
                        {
                            foreach (var label in NewLabels)
                            {
                                // Parses the child markup again for each post instead of reusing
                                // Document, so each DocumentTag call gets its own document
                                // instance.
                                result = BlogBody.DocumentTag(HtmlDocument.CreateFromHtmlContent(children, true), label, TitleLength, ContentLength);
                                htmlBuilder.AppendLine(result);
                            }
                        }
                        else
                        {
                            var labelArray = NewLabels.ToArray();
                            // Index is zero-based over the filtered list. A value outside its
                            // bounds throws, and the catch turns that into empty output.
                            result = BlogBody.DocumentTag(Document, labelArray[Index.Value], TitleLength, ContentLength);
                            htmlBuilder.AppendLine(result);
                        }
                    }
                }
                catch
                {
                    htmlBuilder.AppendLine(string.Empty);
                }

                IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);
                output.Attributes.Clear();
            }
        }

        private IEnumerable<ViewPost> ExcludeLabelName(string LabelName)
        {
            // Matching ignores case because both sides are lowercased. Entries are trimmed and
            // blanks dropped, so "News, ,Tech" excludes the names news and tech.
            var LabelNames = LabelName.ToLower().Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return Labels?.Where(x => !LabelNames.Contains(x.Name.ToLower()));
        }
    }
}
