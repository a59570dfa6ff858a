/*
 * Replaces the text of an h5 that carries ds-sitename or ds-username with the site title or the
 * user name, read asynchronously from the injected widget cache. Only whether each attribute is
 * present matters; its value is never read.
 */
using LordetixTechnologies;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [EditorBrowsable(EditorBrowsableState.Always)]
    [HtmlTargetElement("h5", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class HeadingFive : TagHelper
    {
        [HtmlAttributeName("ds-sitename")]
        public string SiteName { get; set; }

        [HtmlAttributeName("ds-username")]
        public string UserName { get; set; }

        private readonly IWidgetMemoryCache WidgetMemoryCache;

        public HeadingFive(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("h5", StringComparison.OrdinalIgnoreCase))
            {
                // Returning here leaves an ordinary h5 exactly as written, so headings without
                // either attribute are not touched.
                if (SiteName == null && UserName == null)
                {
                    return;
                }

                output.TagName = "h5";

                if (SiteName != null && UserName == null)
                {
                    string Title = await WidgetMemoryCache.GetTitle();
                    output.Content.SetContent(Title);
                }
                else if (SiteName == null && UserName != null)
                {
                    string UserName = await WidgetMemoryCache.GetUserName();
                    output.Content.SetContent(UserName);
                }

                // An explicit end tag lets a self-closing <h5 ds-sitename /> still show its filled
                // text. When both attributes are set, neither branch runs and the heading keeps
                // its own child content.
                output.TagMode = TagMode.StartTagAndEndTag;
            }
        }
    }
}
