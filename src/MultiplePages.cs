/*
 * Renders a multiplepages element by repeating its inner HTML once for each cached page, or once
 * for a single page picked by ds-index. ProcessAsync reads the child markup and takes the page
 * list from the widget cache. That list is capped by ds-count, then filtered by ds-label-exclude
 * through ExcludePageName. Each page goes with a parsed copy of the markup to DocumentTag, which
 * fills elements by id and returns the serialized HTML. The results are joined line by line and
 * replace the element, whose own tag and attributes are dropped.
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
using System.Web;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("multiplepages", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class MultiplePages : TagHelper
    {
        /// <summary>
        /// Set by the constructor; Pages reads page data from it on every access and blocks on the
        /// returned task.
        /// </summary>
        public IWidgetMemoryCache WidgetMemoryCache;

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }
        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        /// <summary>
        /// Null when the cache has no page data; otherwise all pages, or the first Count of them. A
        /// Count of zero or less gives an empty sequence, so nothing renders. The cap comes before
        /// any exclusion, so ds-count 5 with one excluded page among the first five yields four
        /// pages.
        /// </summary>
        private IEnumerable<ViewPage> Pages => WidgetMemoryCache.GetPageData().Result == null ? null : !Count.HasValue ? WidgetMemoryCache.GetPageData().Result : WidgetMemoryCache.GetPageData().Result.Take(Count.Value);

        [HtmlAttributeName("widget")]
        public string Widget { get; set; }
        [HtmlAttributeName("ds-index")]
        public int? Index { get; set; }
        [HtmlAttributeName("ds-count")]
        public int? Count { get; set; }
        [HtmlAttributeName("ds-label-exclude")]
        public string Exclude { get; set; }

        public MultiplePages(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            // An empty tag name makes Razor emit only the content, so the multiplepages wrapper
            // never reaches the page.
            output.TagName = string.Empty;
            var htmlBuilder = new StringBuilder();

            if (context.TagName.Equals("multiplepages", StringComparison.OrdinalIgnoreCase))
            {
                TagHelperContent childContent = await output.GetChildContentAsync(true);
                var children = childContent.GetContent();
                var Document = HtmlDocument.CreateFromHtmlContent(children, true);
                IEnumerable<ViewPage> NewPages = string.IsNullOrEmpty(Exclude) ? Pages : ExcludePageName(Exclude);
                string result = string.Empty;
                try
                {
                    if (NewPages != null && NewPages.Count() > 0)
                    {
                        switch (Index)
                        {
                            case null:
                                foreach (ViewPage page in NewPages)
                                {
                                    // Each page gets a freshly parsed copy because DocumentTag
                                    // edits the document in place and appends to the sociallink
                                    // hrefs. Reusing one document would carry over the previous
                                    // page's values and stack the links.
                                    result = DocumentTag(HtmlDocument.CreateFromHtmlContent(children, true), page);
                                    htmlBuilder.AppendLine(result);
                                }
                                break;
                            default:
                                ViewPage[] pageArray = NewPages.ToArray();
                                // Index is a zero-based position in the filtered list; a value
                                // outside the array throws, and the catch below leaves the output
                                // without this entry.
                                result = DocumentTag(Document, pageArray[Index.Value]);
                                htmlBuilder.AppendLine(result);
                                break;
                        }
                    }
                }
                catch
                {
                    // Any failure while building the output is swallowed here; lines appended
                    // before the failure stay in the output.
                    htmlBuilder.AppendLine(string.Empty);
                }

                IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);
                output.Attributes.Clear();
            }
        }

        private IEnumerable<ViewPage> ExcludePageName(string PageName)
        {
            // Names are lower-cased, split on commas, trimmed and stripped of empties, so "About,
            // ,Contact" becomes ["about","contact"] and matching ignores case.
            var PageNames = PageName.ToLower().Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // Null when Pages is null, which ProcessAsync treats as nothing to render.
            return Pages?.Where(x => !PageNames.Contains(x.PageName.ToLower()));
        }

        private string DocumentTag(HtmlDocument Document, ViewPage page)
        {
            Document.ReplaceContentById("name", page.PageName);
            Document.SetAttribute("id", "id", page.PageName);
            // Links take the form /page/{name}/{id}, with both parts URL-encoded: a page named
            // "About Us" with id "5" gets /page/About+Us/5. The same value goes to link through
            // link4.
            Document.SetAttribute("link", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            Document.SetAttribute("link1", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            Document.SetAttribute("link2", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            Document.SetAttribute("link3", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            Document.SetAttribute("link4", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            Document.ReplaceContentById("firstletter", page.TitleFirstLetter);
            // Social links keep the href already in the template as a prefix and append the page
            // path, so a share URL in the markup ends with /page/{name}/{id}. Each call must start
            // from unedited markup, or the path is appended twice.
            Document.SetAttribute("sociallink", "href", Document.GetAttributeValue("sociallink","href", null) + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            Document.SetAttribute("sociallink1", "href", Document.GetAttributeValue("sociallink1","href", null) + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            Document.SetAttribute("sociallink2", "href", Document.GetAttributeValue("sociallink2","href", null) + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            Document.SetAttribute("sociallink3", "href", Document.GetAttributeValue("sociallink3","href", null) + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            Document.SetAttribute("sociallink4", "href", Document.GetAttributeValue("sociallink4","href", null) + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            // The time element gets the page date formatted by GetCurrentTimeString against the
            // current local time.
            Document.ReplaceContentById("time", page.Date.GetCurrentTimeString(DateTime.Now));
            var encodedPageName = HttpUtility.HtmlAttributeEncode(page.PageName);
            // Placeholders are swapped in the serialized text: a quoted "#name" becomes the
            // attribute-encoded page name, and "##name" becomes that name prefixed with #. For a
            // page "About", "##name" turns into "#About". The leading quote in each pattern keeps
            // the first replacement from touching "##name".
            return Document.HtmlString.Replace($"\"#name\"", $"\"{encodedPageName}\"").Replace($"\"##name\"", $"\"#{encodedPageName}\"");
        }
    }
}
