/*
 * Fills every title element with the site title from the injected widget cache, HTML-encoded. The
 * title element is kept and written with start and end tags.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("title", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class title : TagHelper
    {
        private IWidgetMemoryCache WidgetMemoryCache;

        public title(IWidgetMemoryCache widgetMemoryCache) => WidgetMemoryCache = widgetMemoryCache;

        //this is for Tag Helper
        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("title", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = "title";
                // Encoding before SetHtmlContent keeps characters such as < or & in the title from
                // being read as markup.
                var titleContent = await WidgetMemoryCache.GetTitle();
                var htmlResult = new HtmlString(System.Net.WebUtility.HtmlEncode(titleContent));
                output.Content.SetHtmlContent(htmlResult);

                output.TagMode = TagMode.StartTagAndEndTag;
            }
        }
    }
}
