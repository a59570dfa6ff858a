/*
 * Fills span elements marked with ds-sitename or ds-username with the site title or the user name
 * from the injected widget cache. Only the attribute's presence matters, not its value, and spans
 * with neither attribute are left as they are.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("span", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Span : TagHelper
    {
        private readonly IWidgetMemoryCache WidgetMemoryCache;
        [HtmlAttributeName("ds-sitename")]
        public string SiteName { get; set; }

        [HtmlAttributeName("ds-username")]
        public string UserName { get; set; }

        public Span(IWidgetMemoryCache widgetMemoryCache) => WidgetMemoryCache = widgetMemoryCache;

        //this is for Tag Helper
        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("span", StringComparison.OrdinalIgnoreCase))
            {
                if (SiteName != null || UserName != null)
                {
                    output.TagName = "span";
                    // With both attributes set, neither branch runs: the span keeps its own
                    // content but is still forced into start and end tags.
                    if (SiteName != null && UserName == null)
                    {
                        string Title = await WidgetMemoryCache.GetTitle();
                        output.Content.SetContent(Title);
                    }
                    else if (SiteName == null && UserName != null)
                    {
                        // This local shadows the UserName property inside the branch.
                        string UserName = await WidgetMemoryCache.GetUserName();
                        output.Content.SetContent(UserName);
                    }
                    // Forcing both tags makes a self-closing span render with the filled text.
                    output.TagMode = TagMode.StartTagAndEndTag;
                }
            }
        }
    }
}
