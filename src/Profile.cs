/*
 * Renders a profile element by filling its inner markup with the account details of the user named
 * in the widget cache. ProcessAsync reads the cached user name and fetches that user from the
 * account service. It then hands the parsed child markup to DocumentTag, which writes each field
 * into the element with the matching id. With no cached user name, or on any failure, the element
 * renders as empty content and never keeps its own tag.
 */
using LordetixTechnologies.BloggerDotCore.Interface;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Text;
using LordetixTechnologies.BloggerDotCore;

namespace HtmlTagHelper
{
    [HtmlTargetElement("profile", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Profile: TagHelper
    {
        private IWidgetMemoryCache WidgetMemoryCache;
        private IAccountService AccountService;

        public Profile(IWidgetMemoryCache widgetMemoryCache, IAccountService accountService)
        {
            WidgetMemoryCache = widgetMemoryCache;
            AccountService = accountService;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            output.TagName = string.Empty;
            var htmlBuilder = new StringBuilder();
            if (context.TagName.Equals("profile", System.StringComparison.OrdinalIgnoreCase))
            {
                
                TagHelperContent childContent = await output.GetChildContentAsync(true);
                var children = childContent.GetContent();
                var Document = HtmlDocument.CreateFromHtmlContent(children, true);
                var userName = await WidgetMemoryCache.GetUserName();
                try
                {
                    if(!string.IsNullOrEmpty(userName))
                    {
                        // If the service returns null, DocumentTag throws on its first field
                        // access, and the catch yields empty output.
                        var userIdentity = await AccountService.GetUserByName(userName);
                        string result = DocumentTag(Document, userIdentity);
                        htmlBuilder.AppendLine(result);
                    }
                }
                catch
                {
                    htmlBuilder.AppendLine(string.Empty);
                }

                IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);
                output.Attributes.Clear();
            }
        }

        /// <summary>
        /// Public and static, so other code can fill a parsed template from a UserIdentity. It
        /// edits the given document in place and returns its serialized HTML, so each call needs
        /// its own freshly parsed document.
        /// </summary>
        public static string DocumentTag(HtmlDocument Document, UserIdentity userIdentity)
        {
            Document.ReplaceContentById("username", userIdentity.UserName);
            Document.ReplaceContentById("email", userIdentity.Email);
            Document.ReplaceContentById("firstname", userIdentity.FirstName);
            Document.SetAttribute("userimage", "src", userIdentity.UserImage.ConvertToImageBase64());
            Document.ReplaceContentById("lastname", userIdentity.LastName);
            Document.ReplaceContentById("phonenumber", userIdentity.PhoneNumber);
            Document.ReplaceContentById("date", userIdentity.FormatedDate);
            Document.ReplaceContentById("firstletter", userIdentity.FirstLetter);
            Document.ReplaceContentById("names", userIdentity.Names);
            Document.ReplaceContentById("role", userIdentity.Role);

            return Document.HtmlString;
        }
    }
}
