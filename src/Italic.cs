/*
 * Replaces the text of an i element that carries ds-sitename or ds-username with the site title or
 * the user name, read asynchronously from the injected widget cache. Only whether each attribute
 * is present matters; its value is never read.
 */
using LordetixTechnologies;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [EditorBrowsable(EditorBrowsableState.Always)]
    [HtmlTargetElement("i", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class Italic : TagHelper
    {
        [HtmlAttributeName("ds-sitename")]
        public string SiteName { get; set; }

        [HtmlAttributeName("ds-username")]
        public string UserName { get; set; }

        private readonly IWidgetMemoryCache WidgetMemoryCache;

        public Italic(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("i", StringComparison.OrdinalIgnoreCase))
            {
                // Returning here leaves every ordinary i element, such as an icon, exactly as
                // written.
                if (SiteName == null && UserName == null)
                {
                    return;
                }

                output.TagName = "i";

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

                // An explicit end tag lets a self-closing <i ds-sitename /> still show its filled
                // text. When both attributes are set, neither branch runs and the element keeps
                // its own child content.
                output.TagMode = TagMode.StartTagAndEndTag;
            }
        }
    }
}
