/*
 * Fills in the page head's SEO and sharing metadata from the cache. When a label (a current post)
 * is cached, the title, description and preview image come from that post. Otherwise they come
 * from the site title, the cached description and the favicon. Matching meta tags in the child
 * markup are updated, missing Open Graph tags are appended, and a favicon link and two script tags
 * follow.
 */
using LordetixTechnologies.BloggerDotCore.Interface;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("head", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class HeadTagHelper : TagHelper
    {
        private IWidgetMemoryCache WidgetMemoryCache;
        private LordetixTechnologies.BloggerDotCore.IConfiguration Configuration;

        public HeadTagHelper(IWidgetMemoryCache widgetMemoryCache, LordetixTechnologies.BloggerDotCore.IConfiguration configuration)
        {
            WidgetMemoryCache = widgetMemoryCache;
            Configuration = configuration;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("head", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = "head";

                var Keywords = await WidgetMemoryCache.GetKeyword();
                var Description = await WidgetMemoryCache.GetDescription();
                var label = await WidgetMemoryCache.GetLabel();
                var child = await output.GetChildContentAsync();
                string childContent = child.GetContent();
                // Picks the preview image. With no label it is the favicon. Otherwise it is the
                // first URL found in the post HTML, or, if there is none, a 1000×1000 image drawn
                // from the title's first character and embedded as base64.
                string imageUrl = label is null ? "/favicon.png" :
                     HtmlDocument
                    .CreateFromHtmlContent(label.Post.Content, false)
                    .GetAllUrls()
                    ?.FirstOrDefault() ?? ImageExtension.CreateImageText(label.Post.Title.FirstOrDefault().ToString(), 1000, 1000, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0f, 0f), 1200f, null)
                    .ToArray()
                    .ConvertToImageBase64();
                var title = label is not null ? label.Post.Title : WidgetMemoryCache.GetTitle().Result;

                // With a label, the description is the post's plain text passed through
                // StringLength(300); otherwise it is the cached description.
                var _description = label is not null ? label.Post.Content.GetHtmlText().StringLength(300) : Description;

                HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(childContent);
                htmlDocument.SetAttribute("meta", "name", "keywords", "content", Keywords);
                htmlDocument.SetAttribute("meta", "name", "description", "content", _description);
                // Relative image paths are made absolute with the configured BlogAddress, trimming
                // its trailing slash so "/favicon.png" joins without a double slash.
                htmlDocument.SetAttribute("meta", "property", "og:image", "content", imageUrl.StartsWith("/") ? Configuration["BlogAddress"].ToString().TrimEnd('/') + imageUrl : imageUrl);
                htmlDocument.SetAttribute("meta", "property", "og:title", "content", title);
                htmlDocument.SetAttribute("meta", "property", "og:description", "content", _description);
                HtmlString htmlContent = new HtmlString(htmlDocument.HtmlString);
                output.Content.SetHtmlContent(htmlContent);

                // The check is a plain text search, so it only detects og:image written with
                // exactly this double-quoted spelling.
                if (!childContent.Contains("property=\"og:image\""))
                {
                    var stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine("<meta property=\"og:type\"content=\"website\" />");
                    stringBuilder.AppendLine("<meta property=\"og:image\"content=\"" + System.Net.WebUtility.HtmlEncode(imageUrl.StartsWith("/") ? Configuration["BlogAddress"].ToString().TrimEnd('/') + imageUrl : imageUrl) + "\" />");
                    stringBuilder.AppendLine("<meta property=\"og:title\"content=\"" + System.Net.WebUtility.HtmlEncode(title) + "\" />");
                    stringBuilder.AppendLine("<meta property=\"og:description\"content=\"" + System.Net.WebUtility.HtmlEncode(_description) + "\" />");
                    output.Content.AppendHtmlLine(stringBuilder.ToString());
                }
                if (!childContent.Contains("rel=\"shortcut icon\""))
                {
                    string faviconTag = "<link rel=\"shortcut icon\" href=\"/favicon.png\"  type=\"image/x-icon\"  />";
                    output.Content.AppendHtmlLine(faviconTag);
                }
                // A fresh GUID query string makes each render request a new URL, so browsers do
                // not reuse a cached copy of the scripts.
                output.Content.AppendHtmlLine("<script src=\"/adminwwwroot/js/microsoft/signalr/dist/browser/signalr.min.js?v=" + Guid.NewGuid().ToString() + "\"></script>");
                output.Content.AppendHtmlLine("<script src=\"/adminwwwroot/js/d9c81e89-0f2e-4dcc-bbab-daee137e4502.js?v=" + Guid.NewGuid().ToString() + "\"></script>");

                output.TagMode = TagMode.StartTagAndEndTag;
            }
        }
    }
}
