/*
 * Rewrites the href of link elements in the same way the img helper rewrites src, then appends a
 * v= query parameter (after "&" when the href already has a query, none for a data URL) that holds
 * a new GUID. The GUID is generated on every render, so each page load refers to a different URL
 * and the browser cannot reuse a cached stylesheet.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [EditorBrowsable(EditorBrowsableState.Always)]
    [HtmlTargetElement("link", TagStructure = TagStructure.WithoutEndTag)]
    public class link : TagHelper
    {
        [HtmlAttributeName("href")]
        public string Href { get; set; }

        public override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("link", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(Href))
                {
                    if (VerifyUrl(Href))
                    {
                        output.Attributes.SetAttribute("href", Href.TrimStart('~').Replace("..", "") + (Href.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ? string.Empty : (Href.Contains('?') ? "&v=" : "?v=") + System.Guid.NewGuid().ToString()));
                    }
                    else
                    {
                        // Example: "css/site.css" becomes "/css/site.css?v=" followed by a fresh
                        // GUID; "~/css/site.css" reaches the same path through the branch above.
                        output.Attributes.SetAttribute("href", "/" + Href + (Href.Contains('?') ? "&v=" : "?v=") + System.Guid.NewGuid().ToString());
                    }

                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true when the value starts with "/", "~" or ".", contains http or www in any
        /// letter case, contains a base64 PNG data prefix, or is exactly "#".
        /// </summary>
        private bool VerifyUrl(string url)
        {
            bool isValid = false;
            if (url.StartsWith("/") || url.StartsWith("~") || url.StartsWith(".") || url.Contains("https", StringComparison.OrdinalIgnoreCase) || url.Contains("http", StringComparison.OrdinalIgnoreCase) || url.Contains("data:image/png;base64,", StringComparison.OrdinalIgnoreCase) || url.Equals("#") || url.Contains("www", StringComparison.OrdinalIgnoreCase))
            {
                isValid = true;
            }

            return isValid;
        }
    }
}
