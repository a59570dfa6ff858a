/*
 * Turns a form element that carries ds-action into one of several preset forms. ProcessAsync
 * passes control to FormControl only when Action is set. FormControl picks the action URL, the
 * method and any onsubmit script for that Action. It then hands the parsed child markup to a
 * per-form helper, which sets name, required and value attributes against ds- markers and returns
 * the rewritten HTML. After the body, hidden inputs are appended in a fixed order: the post id for
 * comments, the table name for table operations, then the cached token.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Interface;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("form", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class FormTagHelper : TagHelper
    {
        /// <summary>
        /// Source of the label name, user name, post id and token read while building the form.
        /// </summary>
        private readonly IWidgetMemoryCache WidgetMemoryCache;

        /// <summary>
        /// Used only by ProfileForm to load the signed-in user's details.
        /// </summary>
        private readonly LordetixTechnologies.BloggerDotCore.Interface.IAccountService AccountService;
        #region  mvc

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        /// <summary>
        /// Selects the form preset; FormControl matches it case-sensitively, so "Login" matches no
        /// case.
        /// </summary>
        [HtmlAttributeName("ds-action")]
        public string Action { get; set; }

        #endregion mvc

        /// <summary>
        /// Written into a hidden ds_TableName input for the addrow, modifycolumn, droptable,
        /// deletecolumn and modify actions.
        /// </summary>
        [HtmlAttributeName("ds-table")]
        public string Table { get; set; }
        [HtmlAttributeName("ds-table-encrypt")]
        public string IsEncrypted { get; set; }

        public FormTagHelper(IWidgetMemoryCache widgetMemoryCache, LordetixTechnologies.BloggerDotCore.Interface.IAccountService accountService)
        {
            WidgetMemoryCache = widgetMemoryCache;
            AccountService = accountService;
        }

        /// <summary>
        /// A form without ds-action is left exactly as written; only forms naming an action are
        /// rebuilt.
        /// </summary>
        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("form", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(Action))
                {
                    output.TagName = "form";
                    await FormControl(output);
                    // Set after FormControl so that a self-closed form still renders with an end
                    // tag around the generated content.
                    output.TagMode = TagMode.StartTagAndEndTag;
                }
            }
        }

        /// <summary>
        /// Marks the ds-title element as the required Title field and returns the updated markup.
        /// </summary>
        private string SearchForm(HtmlDocument Document)
        {
            Document.SetUnknownAttribute("ds-title", "name", "Title");
            Document.SetUnknownAttribute("ds-title", "required", "required");
            return Document.HtmlString;
        }

        /// <summary>
        /// Gives the ds-error element a fixed id and makes Email, Subject and Message named,
        /// required fields.
        /// </summary>
        private string ContactForm(HtmlDocument Document)
        {
            Document.SetUnknownAttribute("ds-error", "id", "error456");
            Document.SetUnknownAttribute("ds-email", "name", "Email");
            Document.SetUnknownAttribute("ds-email", "required", "required");
            Document.SetUnknownAttribute("ds-subject", "name", "Subject");
            Document.SetUnknownAttribute("ds-subject", "required", "required");
            Document.SetUnknownAttribute("ds-message", "name", "Message");
            Document.SetUnknownAttribute("ds-message", "required", "required");
            return Document.HtmlString;
        }

        /// <summary>
        /// Every field here is required except UserImage, which only gets a name.
        /// </summary>
        private string RegisterForm(HtmlDocument Document)
        {
            Document.SetUnknownAttribute("ds-username", "name", "UserName");
            Document.SetUnknownAttribute("ds-username", "required", "required");
            Document.SetUnknownAttribute("ds-password", "name", "Password");
            Document.SetUnknownAttribute("ds-password", "required", "required");
            Document.SetUnknownAttribute("ds-email", "name", "Email");
            Document.SetUnknownAttribute("ds-email", "required", "required");
            Document.SetUnknownAttribute("ds-phonenumber", "name", "PhoneNumber");
            Document.SetUnknownAttribute("ds-phonenumber", "required", "required");
            Document.SetUnknownAttribute("ds-firstname", "name", "FirstName");
            Document.SetUnknownAttribute("ds-firstname", "required", "required");
            Document.SetUnknownAttribute("ds-lastname", "name", "LastName");
            Document.SetUnknownAttribute("ds-lastname", "required", "required");
            Document.SetUnknownAttribute("ds-userimage", "name", "UserImage");
            return Document.HtmlString;
        }

        /// <summary>
        /// Fills the profile fields from the stored account of the cached user name, blocking on
        /// both lookups; with no user name the markup is returned untouched.
        /// </summary>
        private string ProfileForm(HtmlDocument Document)
        {
            var UserName = WidgetMemoryCache.GetUserName().Result;
            if (!string.IsNullOrEmpty(UserName))
            {
                var User = AccountService.GetUserByName(UserName).Result;
                Document.SetUnknownAttribute("ds-email", "name", "Email");
                Document.SetUnknownAttribute("ds-email", "value", User.Email);
                Document.SetUnknownAttribute("ds-email", "required", "required");
                Document.SetUnknownAttribute("ds-phonenumber", "name", "PhoneNumber");
                Document.SetUnknownAttribute("ds-phonenumber", "value", User.PhoneNumber);
                Document.SetUnknownAttribute("ds-phonenumber", "required", "required");
                Document.SetUnknownAttribute("ds-firstname", "name", "FirstName");
                Document.SetUnknownAttribute("ds-firstname", "value", User.FirstName);
                Document.SetUnknownAttribute("ds-firstname", "required", "required");
                Document.SetUnknownAttribute("ds-lastname", "name", "LastName");
                Document.SetUnknownAttribute("ds-lastname", "value", User.LastName);
                Document.SetUnknownAttribute("ds-lastname", "required", "required");
                Document.SetUnknownAttribute("ds-userimage", "name", "UserImage");
                Document.SetUnknownAttribute("ds-role", "name", "Role");
                Document.SetUnknownAttribute("ds-role", "required", "required");
                Document.SetUnknownAttribute("ds-role", "value", User.Role);
            }
            return Document.HtmlString;
        }

        /// <summary>
        /// Besides the credential fields, points the ds-forget element's href at the reset-password
        /// page.
        /// </summary>
        private string LoginForm(HtmlDocument Document)
        {
            Document.SetUnknownAttribute("ds-username", "name", "UserName");
            Document.SetUnknownAttribute("ds-username", "required", "required");
            Document.SetUnknownAttribute("ds-password", "name", "Password");
            Document.SetUnknownAttribute("ds-password", "required", "required");
            var value = "/account/resetpassword";
            Document.SetUnknownAttribute("ds-forget", "href", value);
            return Document.HtmlString;
        }

        /// <summary>
        /// Uses a different error id than ContactForm, so both forms can sit on one page with
        /// separate error targets.
        /// </summary>
        private string NewsLetter(HtmlDocument Document)
        {
            Document.SetUnknownAttribute("ds-error", "id", "error567");
            Document.SetUnknownAttribute("ds-email", "name", "Email");
            Document.SetUnknownAttribute("ds-email", "required", "required");
            return Document.HtmlString;
        }

        /// <summary>
        /// When a user name is known, the Name field is prefilled with it and made read-only, so
        /// comments carry the signed-in name.
        /// </summary>
        private string PostComment(HtmlDocument Document, string UserName, string postId)
        {
            Document.SetUnknownAttribute("ds-name", "name", "Name");
            Document.SetUnknownAttribute("ds-name", "required", "required");
            if (!string.IsNullOrEmpty(UserName))
            {
                Document.SetUnknownAttribute("ds-name", "value", UserName);
                Document.SetUnknownAttribute("ds-name", "readonly", "readonly");
                Document.SetUnknownAttribute("ds-name", "required", "required");
            }

            Document.SetUnknownAttribute("ds-content", "name", "Content");
            Document.SetUnknownAttribute("ds-content", "required", "required");
            return Document.HtmlString;
        }

        /// <summary>
        /// Child content is read once up front and shared by every case. An Action that matches no
        /// case leaves Content empty, so the form body becomes empty and only the later hidden
        /// inputs can appear.
        /// </summary>
        private async Task FormControl(TagHelperOutput output)
        {
            var Content = string.Empty;
            TagHelperContent childContent = await output.GetChildContentAsync();
            string postIdInput = string.Empty;
            string tableNameHtml = string.Empty;
            switch (Action)
            {
                case "search":
                    var LabelName = await WidgetMemoryCache.GetLabelName();
                    // An empty label name posts to the site root; a label such as "news" gives
                    // "/label/news".
                    var SearchUrl = string.IsNullOrEmpty(LabelName) ? "/" : "/label/" + LabelName;
                    output.Attributes.SetAttribute("action", SearchUrl);
                    output.Attributes.SetAttribute("method", "post");
                    HtmlDocument SearchDocument = HtmlDocument.CreateFromHtmlContent(childContent.GetContent());
                    Content = SearchForm(SearchDocument);
                    break;

                case "contact":
                    var ContactUrl = "/home/contactus";
                    output.Attributes.SetAttribute("action", ContactUrl);
                    output.Attributes.SetAttribute("method", "post");
                    // Returning false from onsubmit stops the browser's own submission, so the
                    // script function handles the data.
                    var Operation = "contactUs(this); return false;";
                    output.Attributes.SetAttribute("onsubmit", Operation);
                    HtmlDocument ContactDocument = HtmlDocument.CreateFromHtmlContent(childContent.GetContent());
                    Content = ContactForm(ContactDocument);
                    break;

                case "login":
                    var LoginUrl = "/account/login";
                    output.Attributes.SetAttribute("action", LoginUrl);
                    output.Attributes.SetAttribute("method", "post");
                    HtmlDocument LoginDocument = HtmlDocument.CreateFromHtmlContent(childContent.GetContent());
                    Content = LoginForm(LoginDocument);
                    break;

                case "register":
                    var RegisterUrl = "/account/register";
                    output.Attributes.SetAttribute("action", RegisterUrl);
                    output.Attributes.SetAttribute("method", "post");
                    HtmlDocument RegisterDocument = HtmlDocument.CreateFromHtmlContent(childContent.GetContent());
                    Content = RegisterForm(RegisterDocument);
                    break;

                case "profile":
                    var EditProfileUrl = "/account/editprofile";
                    output.Attributes.SetAttribute("action", EditProfileUrl);
                    output.Attributes.SetAttribute("method", "post");
                    HtmlDocument ProfileDocument = HtmlDocument.CreateFromHtmlContent(childContent.GetContent());
                    Content = ProfileForm(ProfileDocument);
                    break;

                case "subscribe":
                    var NewsLetterUrl = "/home/subscribe";
                    output.Attributes.SetAttribute("action", NewsLetterUrl);
                    output.Attributes.SetAttribute("method", "post");
                    var NewsLetterOperation = "sendSubscriber(this); return false;";
                    output.Attributes.SetAttribute("onsubmit", NewsLetterOperation);
                    HtmlDocument NewsLetterDocument = HtmlDocument.CreateFromHtmlContent(childContent.GetContent());
                    Content = NewsLetter(NewsLetterDocument);
                    break;

                case "comment":
                    var CommentUrl = "/home/postcomment";
                    // Both values come from the cache; the post id goes into a hidden input after
                    // the body, not through PostComment.
                    var postId = await WidgetMemoryCache.GetPostId();
                    var UserName = await WidgetMemoryCache.GetUserName();
                    output.Attributes.SetAttribute("action", CommentUrl);
                    output.Attributes.SetAttribute("method", "post");
                    HtmlDocument CommentDocument = HtmlDocument.CreateFromHtmlContent(childContent.GetContent());
                    Content = PostComment(CommentDocument, UserName, postId);
                    // The post id is HTML-encoded so quotes or angle brackets in it cannot break
                    // out of the value attribute.
                    postIdInput = "<input type=\"hidden\" name=\"PostId\" id=\"PostId\" value=\"" + System.Net.WebUtility.HtmlEncode(postId) + "\"/>";
                    break;

                // The five table cases share one pattern. The action is "#" with method get and an
                // onsubmit handler that returns false, and the child markup passes through
                // unchanged.
                case "addrow":
                    var AddRowOperation = "addRow(this); return false;";
                    tableNameHtml = "<input type=\"hidden\" id=\"ds_TableName\" value=\"" + Table + "\"/>";
                    output.Attributes.SetAttribute("action", "#");
                    output.Attributes.SetAttribute("method", "get");
                    output.Attributes.SetAttribute("onsubmit", AddRowOperation);
                    Content = childContent.GetContent();
                    break;

                case "modifycolumn":
                    var ModifyColumnOperation = "modifyColumn(this); return false;";
                    tableNameHtml = "<input type=\"hidden\" id=\"ds_TableName\"  value=\"" + Table + "\"/>";
                    output.Attributes.SetAttribute("action", "#");
                    output.Attributes.SetAttribute("method", "get");
                    output.Attributes.SetAttribute("onsubmit", ModifyColumnOperation);
                    Content = childContent.GetContent();
                    break;

                case "droptable":
                    var DropTableOperation = "dropTable(); return false;";
                    tableNameHtml = "<input type=\"hidden\" id=\"ds_TableName\"  value=\"" + Table + "\"/>";
                    output.Attributes.SetAttribute("action", "#");
                    output.Attributes.SetAttribute("method", "get");
                    output.Attributes.SetAttribute("onsubmit", DropTableOperation);
                    Content = childContent.GetContent();
                    break;

                case "deletecolumn":
                    var DeleteColumnOperation = "deleteColumn(this); return false;";
                    tableNameHtml = "<input type=\"hidden\" id=\"ds_TableName\"  value=\"" + Table + "\"/>";
                    output.Attributes.SetAttribute("action", "#");
                    output.Attributes.SetAttribute("method", "get");
                    output.Attributes.SetAttribute("onsubmit", DeleteColumnOperation);
                    Content = childContent.GetContent();
                    break;

                case "modify":
                    var UpdateColumnOperation = "modify(this); return false;";
                    tableNameHtml = "<input type=\"hidden\" id=\"ds_TableName\" value=\"" + Table + "\"/>";
                    output.Attributes.SetAttribute("action", "#");
                    output.Attributes.SetAttribute("method", "get");
                    output.Attributes.SetAttribute("onsubmit", UpdateColumnOperation);
                    Content = childContent.GetContent();
                    break;
            }
            // Replaces the original children with the rewritten markup before any hidden inputs
            // are appended.
            var htmlResult = new HtmlString(Content);
            output.Content.SetHtmlContent(htmlResult);

            if (!string.IsNullOrEmpty(postIdInput))
            {
                htmlResult = new HtmlString(postIdInput);
                output.Content.AppendHtml(htmlResult);
            }

            // The token is read for every action, blocking on the cache call, and is added last
            // after any post id or table input.
            var token = WidgetMemoryCache.GetToken().Result;
            if (!string.IsNullOrEmpty(tableNameHtml))
            {
                output.Content.AppendHtml(new HtmlString(tableNameHtml));
            }
            if (!string.IsNullOrEmpty(token))
            {
                string verificationInput = "<input type=\"hidden\" name=\"__DraroTraRequestVerificationToken\" id=\"__DraroTraRequestVerificationToken\" value=\"" + token + "\"/>";
                output.Content.AppendHtml(new HtmlString(verificationInput));
            }
        }
    }
}
