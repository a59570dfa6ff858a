/*
 * Fills the tag's child markup with the single page read from the widget cache and emits it in
 * place of the tag. Template elements keyed name, image, link, id, date, content, firstletter,
 * sociallink and time receive the page's title, picture, URL, identifier, date and body. Rendering
 * produces nothing when the cache has no page or any step throws.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace HtmlTagHelper
{
    [HtmlTargetElement("singlepage", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class SinglePage : TagHelper
    {
        public IWidgetMemoryCache WidgetMemoryCache;

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        /// <summary>
        /// Blocks on the cache task and re-reads the page on each access. ProcessAsync reads it
        /// only once, into page.
        /// </summary>
        private Page GetPage => WidgetMemoryCache.GetPage().Result;

        public SinglePage(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("singlepage", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;

                Page page = GetPage;

                string Content = string.Empty;

                var childContent = await output.GetChildContentAsync(true);
                string children = childContent.GetContent();

                var Document = HtmlDocument.CreateFromHtmlContent(children, true);

                // The page body is parsed separately only to collect its URLs. The first one found
                // becomes the image source.
                var contentDocument = page is null ? null : HtmlDocument.CreateFromHtmlContent(page.Content, false);
                var urlLinks = contentDocument?.GetAllUrls();

                var ImageUrl = urlLinks?.FirstOrDefault();

                try
                {
                    if (page is not null)
                    {
                        Document.ReplaceContentById("name", page.Title);
                        // Without a URL in the body, the image is a generated 1200 by 1200 picture
                        // of the title's first character, embedded as base64.
                        Document.SetAttribute("image", "src", ImageUrl ?? ImageExtension.ConvertToImageBase64(ImageExtension.CreateImageText(page.Title?.FirstOrDefault().ToString(), 1200, 1200, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0, 0), 1200).ToArray()));
                        // The title and id are each URL-encoded before the whole path is
                        // path-encoded, so title My Page with id 7 gives /page/My+Page/7. Elements
                        // link through link4 all receive this same URL.
                        Document.SetAttribute("link", "href", HttpUtility.UrlPathEncode("/page/" + HttpUtility.UrlEncode(page.Title) + "/" + HttpUtility.UrlEncode(page.PageId)));
                        Document.SetAttribute("link1", "href", HttpUtility.UrlPathEncode("/page/" + HttpUtility.UrlEncode(page.Title) + "/" + HttpUtility.UrlEncode(page.PageId)));
                        Document.SetAttribute("link2", "href", HttpUtility.UrlPathEncode("/page/" + HttpUtility.UrlEncode(page.Title) + "/" + HttpUtility.UrlEncode(page.PageId)));
                        Document.SetAttribute("link3", "href", HttpUtility.UrlPathEncode("/page/" + HttpUtility.UrlEncode(page.Title) + "/" + HttpUtility.UrlEncode(page.PageId)));
                        Document.SetAttribute("link4", "href", HttpUtility.UrlPathEncode("/page/" + HttpUtility.UrlEncode(page.Title) + "/" + HttpUtility.UrlEncode(page.PageId)));

                        Document.ReplaceContentById("id", page.PageId);
                        Document.SetAttribute("id", "value", page.PageId);

                        // Formatted with the current culture's long date pattern.
                        Document.ReplaceContentById("date", page.PageDate.ToLongDateString());

                        Document.ReplaceContentById("content", page.Content);

                        Document.ReplaceContentById("firstletter", page.Title?.FirstOrDefault().ToString());

                        // social link
                        Document.SetAttribute("sociallink", "href", Document.GetAttributeValue("sociallink", "href") + HttpUtility.UrlPathEncode("/page/" + HttpUtility.UrlEncode(page.Title) + "/" + HttpUtility.UrlEncode(page.PageId)));
                        // Each social link keeps its href from the template and has the page path
                        // appended, so any prefix written in the template ends with the page URL.
                        Document.SetAttribute("sociallink1", "href", Document.GetAttributeValue("sociallink1", "href") + HttpUtility.UrlPathEncode("/page/" + HttpUtility.UrlEncode(page.Title) + "/" + HttpUtility.UrlEncode(page.PageId)));
                        Document.SetAttribute("sociallink2", "href", Document.GetAttributeValue("sociallink2", "href") + HttpUtility.UrlPathEncode("/page/" + HttpUtility.UrlEncode(page.Title) + "/" + HttpUtility.UrlEncode(page.PageId)));
                        Document.SetAttribute("sociallink3", "href", Document.GetAttributeValue("sociallink3", "href") + HttpUtility.UrlPathEncode("/page/" + HttpUtility.UrlEncode(page.Title) + "/" + HttpUtility.UrlEncode(page.PageId)));
                        Document.SetAttribute("sociallink4", "href", Document.GetAttributeValue("sociallink4", "href") + HttpUtility.UrlPathEncode("/page/" + HttpUtility.UrlEncode(page.Title) + "/" + HttpUtility.UrlEncode(page.PageId)));

                        // Computed from the page date and the current local time.
                        Document.ReplaceContentById("time", HtmlStringExtension.GetCurrentTimeString(page.PageDate, DateTime.Now));

                        // Template text written exactly as "#name" becomes the quoted title, and
                        // "##name" becomes the title after a #. For the title Hello these yield
                        // "Hello" and "#Hello".
                        Content = Document.HtmlString.Replace("\"#name\"", $"\"{page.Title}\"").Replace("\"##name\"", $"\"#{page.Title}\"");
                    }
                }
                catch
                {
                    // Any exception discards all filled markup rather than emitting a partial
                    // page.
                    Content = string.Empty;
                }

                IHtmlContent htmlResult = new HtmlString(Content);
                output.Content.SetHtmlContent(htmlResult);
            }
        }
    }
}
