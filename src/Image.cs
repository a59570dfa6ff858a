/*
 * Turns the src of img elements into a root-relative path. Sources that already look rooted,
 * parent-relative, absolute, an image data URI or "#" are kept, but a leading "~" and every ".."
 * in them is removed; any other value is treated as a bare path under the site root.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [EditorBrowsable(EditorBrowsableState.Always)]
    [HtmlTargetElement("img", TagStructure = TagStructure.WithoutEndTag)]
    public class Image : TagHelper
    {
        [HtmlAttributeName("src")]
        public string Src { get; set; }

        public override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("img", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(Src))
                {
                    if (VerifyUrl(Src))
                    {
                        output.Attributes.SetAttribute("src", Src.TrimStart('~').Replace("..", ""));
                    }
                    else
                    {
                        // Example: "images/a.png" becomes "/images/a.png", and "~/images/a.png"
                        // reaches the same result through the branch above.
                        output.Attributes.SetAttribute("src", "/" + Src);
                    }

                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true when the value starts with "/", "~" or ".", contains http or www in any
        /// letter case, contains an image data prefix, or is exactly "#".
        /// </summary>
        private bool VerifyUrl(string url)
        {
            bool isValid = false;
            if (url.StartsWith("/") || url.StartsWith("~") || url.StartsWith(".") || url.Contains("https", StringComparison.OrdinalIgnoreCase) || url.Contains("http", StringComparison.OrdinalIgnoreCase) || url.Contains("data:image/", StringComparison.OrdinalIgnoreCase) || url.Equals("#") || url.Contains("www", StringComparison.OrdinalIgnoreCase))
            {
                isValid = true;
            }

            return isValid;
        }
    }
}
