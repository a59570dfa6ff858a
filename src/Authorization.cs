/*
 * Shows different parts of an auth element's inner HTML depending on whether the widget cache
 * reports a user name. A signed-in user gets a greeting and loses the login and register elements.
 * Otherwise the greeting element is removed and the login and register links are pointed at the
 * account pages.
 */
using LordetixTechnologies.Extension;

using Microsoft.AspNetCore.Razor.TagHelpers;

using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("auth", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Authorization : TagHelper
    {
        private readonly IWidgetMemoryCache WidgetMemoryCache;
        [HtmlAttributeName("ds-text")]
        public string Text { get; set; }

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }
        public Authorization(IWidgetMemoryCache widgetMemoryCache)
        {
            this.WidgetMemoryCache = widgetMemoryCache;
        }

        public async override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("auth", StringComparison.OrdinalIgnoreCase))
            {
                // The user name is read before the child content is parsed. An empty or null name
                // is treated as not signed in.
                string UserName = await this.WidgetMemoryCache.GetUserName();
                TagHelperContent childContent = await output.GetChildContentAsync();
                string children = childContent.GetContent();
                LordetixTechnologies.Extension.HtmlDocument Document = LordetixTechnologies.Extension.HtmlDocument.CreateFromHtmlContent(children, true);
                output.TagName = string.Empty;
                if (!string.IsNullOrEmpty(UserName))
                {
                    // The greeting is ds-text, one space, then the name. Text "Hello" with user
                    // "ann" gives "Hello ann". A null Text leaves a leading space.
                    Document.ReplaceContentById("username", Text +" "+ UserName);
                    Document.RemoveById("login");
                    Document.RemoveById("register");
                }
                else
                {
                    // Only elements with these exact ids are affected. Any other markup in the
                    // template is emitted unchanged in both branches.
                    Document.RemoveById("username");
                    Document.SetAttribute("login", "href", "/account/login");
                    Document.SetAttribute("register", "href", "/account/register");
                }
                output.Content.SetHtmlContent(Document.HtmlString);
            }
        }
    }
}
