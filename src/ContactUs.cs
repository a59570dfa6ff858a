/*
 * Turns the child markup of a contactus element into a posting contact form. The children are
 * parsed into an HtmlDocument. The form target gets the contact URL, the POST method and a submit
 * handler, and the error target gets a fixed id. The email, subject and message targets get field
 * names and the required flag, and the result then replaces the content with no wrapper tag.
 */
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Threading.Tasks;
using System.ComponentModel;

namespace HtmlTagHelper
{
    [Obsolete("Use form tag and set ds-action to contact")]
    [HtmlTargetElement("contactus", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]

    public class ContactUs : TagHelper
    {
        private const string Url = "/home/contactus";


        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }
        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("contactus", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;
                string Content = string.Empty;
                // Returning false from onsubmit cancels the browser's own submission and leaves
                // sending to the contactUs script function. The action and method apply only when
                // that handler does not run.
                string Operation = "contactUs(this); return false;";
                TagHelperContent childContent = await output.GetChildContentAsync();
                string children = childContent.GetContent();
                HtmlDocument Document = HtmlDocument.CreateFromHtmlContent(children, true);

                Document.SetAttribute("form", "action", Url);
                Document.SetAttribute("form", "method", "post");
                Document.SetAttribute("form", "onsubmit", Operation);
                Document.SetAttribute("error", "id", "error456");
                // The names Email, Subject and Message become the keys under which the field
                // values are posted to the contact URL.
                Document.SetAttribute("email", "name", "Email");
                Document.SetAttribute("email", "required", "required");
                Document.SetAttribute("subject", "name", "Subject");
                Document.SetAttribute("subject", "required", "required");
                Document.SetAttribute("message", "name", "Message");
                Document.SetAttribute("message", "required", "required");

                Content = Document.HtmlString;
                IHtmlContent htmlResult = new HtmlString(Content);
                output.Content.SetHtmlContent(htmlResult);
                // Clearing the attributes leaves only the processed form markup in the output.
                output.Attributes.Clear();
            }
        }
    }
}
