/*
 * Rewrites the src of every script tag that has one, appending a v query parameter holding a new
 * GUID so each render emits a distinct URL. Sources that VerifyUrl accepts lose leading tildes and
 * every double dot. All other sources get a leading slash.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("script", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class script : TagHelper
    {
        [HtmlAttributeName("src")]
        public string Src { get; set; }

        public override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("script", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(Src))
                {
                    if (VerifyUrl(Src))
                    {
                        // Uses &v= when the source already has a query string. For example,
                        // ~/js/a.js becomes /js/a.js?v= followed by the GUID.
                        output.Attributes.SetAttribute("src", Src.TrimStart('~').Replace("..", "") + (Src.Contains('?') ? "&v=" : "?v=") + Guid.NewGuid().ToString());
                    }
                    else
                    {
                        // Here js/a.js becomes /js/a.js?v= followed by the GUID.
                        output.Attributes.SetAttribute("src", "/" + Src + (Src.Contains('?') ? "&v=" : "?v=") + Guid.NewGuid().ToString());
                    }

                }
            }
            return Task.CompletedTask;
        }

        private bool VerifyUrl(string url)
        {
            bool result = false;
            // Accepts a source that starts with /, ~ or ., contains http, www or a PNG base64 data
            // prefix, or is exactly #.
            if (url.StartsWith("/") || url.StartsWith("~") || url.StartsWith(".") || url.Contains("https", StringComparison.OrdinalIgnoreCase) || url.Contains("http", StringComparison.OrdinalIgnoreCase) ||
                url.Contains("data:image/png;base64,", StringComparison.OrdinalIgnoreCase) || url.Equals("#") ||
                url.Contains("www", StringComparison.OrdinalIgnoreCase))
            {
                result = true;
            }

            return result;

        }
    }
}
