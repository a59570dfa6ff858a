/*
 * Turns the child markup of a subscribe element into a subscription form that posts. The children
 * are parsed into an HtmlDocument, and the elements keyed form, error and email get fixed
 * attributes. The resulting markup then replaces the element with no wrapper tag.
 */
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [Obsolete("Use form tag and set ds-action to subscribe")]
    [HtmlTargetElement("subscribe", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Subscribe : TagHelper
    {
        /// <summary>
        /// Every form built here posts to this path.
        /// </summary>
        private const string Url = "/home/subscribe";

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("subscribe", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;
                string Content = string.Empty;
                // The onsubmit handler calls sendSubscriber with the form and returns false, which
                // stops the browser's own submit.
                var Operation = "sendSubscriber(this); return false;";
                var childContent = await output.GetChildContentAsync(true);
                var children = childContent.GetContent();
                var Document = HtmlDocument.CreateFromHtmlContent(children, true);
                Document.SetAttribute("form", "action", Url);
                Document.SetAttribute("form", "method", "post");
                Document.SetAttribute("form", "onsubmit", Operation);
                // The error slot is given a fixed id, so the id stays unique only while a page
                // holds one such form.
                Document.SetAttribute("error", "id", "error567");
                // The email field is named Email and marked required, so the browser blocks an
                // empty submit.
                Document.SetAttribute("email", "name", "Email");
                Document.SetAttribute("email", "required", "required");

                Content = Document.HtmlString;

                var htmlResult = new HtmlString(Content);

                output.Content.SetHtmlContent(htmlResult);
            }
        }
    }
}
