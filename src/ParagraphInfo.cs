/*
 * Fills a p element that carries ds-sitename or ds-username with the site title or the user name
 * from the widget cache. A p with neither attribute is left untouched. With only ds-sitename it
 * gets the title, and with only ds-username it gets the user name. With both, its written content
 * is kept. SetContent text-encodes the value.
 */
using LordetixTechnologies.Extension;
using LordetixTechnologies.BloggerDotCore;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("p", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class ParagraphInfo : TagHelper
    {
        private readonly IWidgetMemoryCache WidgetMemoryCache;

        [HtmlAttributeName("ds-sitename")]
        public string SiteName { get; set; }
        [HtmlAttributeName("ds-username")]
        public string UserName { get; set; }
        public ParagraphInfo(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("p", StringComparison.OrdinalIgnoreCase))
            {
                // Only whether each attribute was given matters; their values are never read.
                if (SiteName == null && UserName == null) return;
                output.TagName = "p";
                if (SiteName != null && UserName == null)
                {
                    var Title = await WidgetMemoryCache.GetTitle();
                    output.Content.SetContent(Title);
                }
                else if(SiteName == null && UserName != null)
                {
                    var UserName = await WidgetMemoryCache.GetUserName();
                    output.Content.SetContent(UserName);
                }
                // Forces an explicit closing tag, so a self-closing p still renders as an opening
                // and closing pair around the text.
                output.TagMode = TagMode.StartTagAndEndTag;
            }
        }
    }
}
