/*
 * Replaces a sitename element with the site title read from the injected widget cache, writing it
 * as encoded text with no wrapper tag.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("sitename", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class SiteName : TagHelper
    {
        private readonly IWidgetMemoryCache WidgetMemoryCache;
        public SiteName(IWidgetMemoryCache widgetMemoryCache) => WidgetMemoryCache = widgetMemoryCache;
        //this is for Tag Helper
        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            // The title is fetched before the tag check, so the cache is queried on every call.
            string Title = await WidgetMemoryCache.GetTitle();
            if (context.TagName.Equals("sitename", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;
                output.Content.SetContent(Title);
            }
        }
    }
}
