/*
 * Replaces the logout element with its own child markup after setting the href of the template's
 * link element to the logout endpoint. No wrapper element is written.
 */
using LordetixTechnologies;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [EditorBrowsable(EditorBrowsableState.Always)]
    [HtmlTargetElement("logout", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class LogOut : TagHelper
    {
        private const string Url = "/account/logout";

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("logout", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;
                string Content = string.Empty;
                TagHelperContent childContent = await output.GetChildContentAsync(true);
                // The child markup acts as the template, and only the link's href is changed.
                HtmlDocument Document = HtmlDocument.CreateFromHtmlContent(childContent.GetContent(), true);
                Document.SetAttribute("link", "href", Url);
                Content = Document.HtmlString;

                // HtmlString writes the template's markup without encoding, so its tags render as
                // HTML rather than as text.
                IHtmlContent htmlResult = new HtmlString(Content);
                output.Content.SetHtmlContent(htmlResult);
            }
        }
    }
}
