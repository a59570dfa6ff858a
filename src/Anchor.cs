/*
 * Rewrites the href of anchor elements as Razor renders them. ProcessAsync first checks the
 * ds-link-type attribute. The four account link types each get a fixed account path. Any other
 * href is checked by VerifyUrl: it is kept, with light cleanup, when it already looks like an
 * address, and is otherwise prefixed with a slash.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Razor.TagHelpers;

namespace HtmlTagHelper
{
    [HtmlTargetElement("a", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Anchor : TagHelper
    {
        [HtmlAttributeName("href")]
        public string Href { get; set; }
        [HtmlAttributeName("ds-link-type")]
        public string linkType { get; set; }
        public override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("a", StringComparison.OrdinalIgnoreCase))
            {
                // An anchor with a missing or empty href is left unchanged, even when a link type
                // is given. The account paths below are only applied when some href is present.
                if (!string.IsNullOrEmpty(Href))
                {
                    switch (linkType)
                    {
                        case "logout":
                            output.Attributes.SetAttribute("href", "/account/logout");
                            break;
                        case "login":
                            output.Attributes.SetAttribute("href", "/account/login");
                            break;
                        case "register":
                            output.Attributes.SetAttribute("href", "/account/register");
                            break;
                        case "forget":
                            output.Attributes.SetAttribute("href", "/account/resetpassword");
                            break;
                        default:
                            // Recognised addresses lose leading tildes and every ".." sequence, so
                            // "~/blog" becomes "/blog". Anything else is made root-relative, so
                            // "about" becomes "/about".
                            if (VerifyUrl(Href))
                                output.Attributes.SetAttribute("href", Href.TrimStart('~').Replace("..", ""));
                            else
                                output.Attributes.SetAttribute("href", "/" + Href);
                            break;
                    }
                }
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Returns true when the value starts with "/", "~", ".", "#", "mailto:" or "tel:", or
        /// contains "http", "www" or a PNG data-URI prefix anywhere. The text checks ignore case. A
        /// bare name such as "about" returns false.
        /// </summary>
        private bool VerifyUrl(string url)
        {
            bool isValid = false;
            if (url.StartsWith("/") || url.StartsWith("~") || url.StartsWith(".")
                || url.Contains("https", StringComparison.OrdinalIgnoreCase)
                || url.Contains("http", StringComparison.OrdinalIgnoreCase)
                || url.Contains("data:image/png;base64,", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("#")
                || url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("tel:", StringComparison.OrdinalIgnoreCase)
                || url.Contains("www", StringComparison.OrdinalIgnoreCase))
            {
                isValid = true;
            }
            return isValid;
        }
    }
}
