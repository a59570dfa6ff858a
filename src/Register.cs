/*
 * Turns the tag's child markup into a registration form. The form element gets a POST action to
 * /account/register, and the error element gets validation-summary markup. Each input field gets
 * its posted name, and all fields except the user image are marked required. The tag itself is
 * dropped, and only the rewritten markup is emitted.
 */
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    /// <summary>
    /// The class still runs. The attribute only makes the compiler warn wherever it is referenced,
    /// pointing to a form tag with ds-action set to register.
    /// </summary>
    [Obsolete("Use form tag and set ds-action to register")]
    [HtmlTargetElement("register", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Register : TagHelper
    {
        private const string Url = "/account/register";

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("register", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;

                string Content = string.Empty;

                // Passing true returns the cached child content if it was already rendered, rather
                // than rendering it again.
                var childContent = await output.GetChildContentAsync(true);

                string ErrorHtml = "<ul> <li display='none'>  </li>   </ul>";

                string children = childContent.GetContent();

                var Document = HtmlDocument.CreateFromHtmlContent(children, true);

                Document.SetAttribute("form", "action", Url);
                Document.SetAttribute("form", "method", "post");

                // The class, the appended list and data-valmsg-summary together give the markup
                // the shape ASP.NET Core unobtrusive validation uses for a validation summary, so
                // client-side validation can fill the list.
                Document.SetAttribute("error", "class", "validation-summary-valid");
                Document.AppendContentById("error", ErrorHtml);
                Document.SetAttribute("error", "data-valmsg-summary", "true");

                // Each name is the form key that the field's value is posted under. Required makes
                // the browser refuse to submit the form while that field is empty.
                Document.SetAttribute("username", "name", "UserName");
                Document.SetAttribute("username", "required", "required");

                Document.SetAttribute("password", "name", "Password");
                Document.SetAttribute("password", "required", "required");

                Document.SetAttribute("email", "name", "Email");
                Document.SetAttribute("email", "required", "required");

                Document.SetAttribute("phonenumber", "name", "PhoneNumber");
                Document.SetAttribute("phonenumber", "required", "required");

                Document.SetAttribute("firstname", "name", "FirstName");
                Document.SetAttribute("firstname", "required", "required");

                Document.SetAttribute("lastname", "name", "LastName");
                Document.SetAttribute("lastname", "required", "required");

                Document.SetAttribute("userimage", "name", "UserImage");

                Content = Document.HtmlString;

                IHtmlContent htmlResult = new HtmlString(Content);
                output.Content.SetHtmlContent(htmlResult);

            }
        }
    }
}
