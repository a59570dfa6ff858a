/*
 * Fills an h1 marked with ds-sitename or ds-username. The site name marker gives the cached site
 * title, and the user name marker gives the cached user name. The heading is left alone when
 * neither marker is present.
 */
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("h1", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class HeadingOneTagHelper : TagHelper
    {
        private readonly IWidgetMemoryCache WidgetMemoryCache;

        #region Mvc

        [HtmlAttributeName("ds-sitename")]
        public string SiteName { get; set; }

        [HtmlAttributeName("ds-username")]
        public string UserName { get; set; }

        #endregion Mvc

        public HeadingOneTagHelper(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("h1", StringComparison.OrdinalIgnoreCase))
            {
                // With neither attribute present, the heading is left exactly as authored.
                if (SiteName is null && UserName is null) { return; }
                output.TagName = "h1";
                // When both attributes are present, neither branch runs and the authored child
                // content is kept.
                if (SiteName is not null && UserName is null)
                {
                    var Title = await WidgetMemoryCache.GetTitle();
                    output.Content.SetContent(Title);
                }
                else if (SiteName is null && UserName is not null)
                {
                    // This local shadows the UserName property, so the cached value rather than
                    // the attribute value is written.
                    var UserName = await WidgetMemoryCache.GetUserName();
                    output.Content.SetContent(UserName);
                }
                // Ensures a self-closed h1 still renders with an end tag around the inserted text.
                output.TagMode = TagMode.StartTagAndEndTag;
            }
        }
    }
}
