/*
 * Turns a blogsearch element's inner HTML into a search form. The form posts to the site root, or
 * to the current label's page when the widget cache reports a label. The element with id "title"
 * becomes a required field named "Title". The wrapper tag and its attributes are removed from the
 * output.
 */
using LordetixTechnologies.Extension;

using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;

using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [Obsolete("Use form tag and set ds-action to search")]
    [HtmlTargetElement("blogsearch", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class BlogSearch : TagHelper
    {
        private readonly IWidgetMemoryCache WidgetMemoryCache;
        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        public BlogSearch(IWidgetMemoryCache widgetMemoryCache)
        {
            this.WidgetMemoryCache = widgetMemoryCache;
        }

        public async override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("blogsearch", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;
                string Content = string.Empty;
                TagHelperContent childContent = await output.GetChildContentAsync();
                var LabelName = await this.WidgetMemoryCache.GetLabelName();
                // With label "news" the action is "/label/news". Without a label it is "/". The
                // path is URL-encoded before being set.
                string url = string.IsNullOrEmpty(LabelName) ? "/" : $"/label/{LabelName}";
                LordetixTechnologies.Extension.HtmlDocument Document = LordetixTechnologies.Extension.HtmlDocument.CreateFromHtmlContent(childContent.GetContent(), true);
                Document.SetAttribute("form", "action", System.Web.HttpUtility.UrlPathEncode(url));
                Document.SetAttribute("form", "method", "post");
                // Giving the input the name "Title" makes its value post as a form field called
                // Title, and required stops the browser submitting an empty search.
                Document.SetAttribute("title", "name", "Title");
                Document.SetAttribute("title", "required", "required");
                Content = Document.HtmlString;             
                IHtmlContent htmlResult = new HtmlString(Content);
                output.Content.SetHtmlContent(htmlResult);
                output.Attributes.Clear();
            }
        }
    }
}
