/*
 * Fills a login template written as the element's child markup. The form is pointed at the login
 * endpoint with POST, the username and password fields are given the names UserName and Password
 * so that the posted form binds to those names, and the forgot-password link is set. The error
 * element is prepared as a client-side validation summary, and the result replaces the element
 * with no wrapper.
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
    [HtmlTargetElement("login", TagStructure = TagStructure.NormalOrSelfClosing)]
    [Obsolete("Use form tag and set ds-action to login")]
    public class Login : TagHelper
    {
        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        private const string Url = "/account/login";
        private const string ForgetPasswordUrl = "/account/resetpassword";

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("login", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;
                string Content = string.Empty;
                // Passing true reuses child content that has already been computed instead of
                // rendering it again.
                TagHelperContent childContent = await output.GetChildContentAsync(true);

                // The empty list gives the client validation script a list to fill with messages.
                // The class validation-summary-valid marks the summary as having no errors yet.
                string ErrorHtml = "<ul> <li display='none'>  </li>   </ul>";
                HtmlDocument Document = HtmlDocument.CreateFromHtmlContent(childContent.GetContent(), true);
                Document.SetAttribute("form", "action", Url);
                Document.SetAttribute("form", "method", "post");
                Document.SetAttribute("error", "class", "validation-summary-valid");
                Document.SetAttribute("error", "data-valmsg-summary", "true");
                Document.AppendContentById("error", ErrorHtml);
                Document.SetAttribute("username", "name", "UserName");
                Document.SetAttribute("username", "required", "required");
                Document.SetAttribute("password", "name", "Password");
                Document.SetAttribute("password", "required", "required");
                Document.SetAttribute("forgetpassword", "href", ForgetPasswordUrl);
                Content = Document.HtmlString;
                IHtmlContent htmlResult = new HtmlString(Content);
                output.Content.SetHtmlContent(htmlResult);
                output.Attributes.Clear();
            }
        }
    }
}
