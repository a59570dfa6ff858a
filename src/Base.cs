/*
 * Rewrites the href of a base element. Recognised addresses are cleaned the same way as anchors,
 * other values get a leading slash. A "v" query parameter holding a new GUID is always appended,
 * so the emitted URL differs on every render.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Razor.TagHelpers;

namespace HtmlTagHelper
{
    [HtmlTargetElement("base", TagStructure = TagStructure.WithoutEndTag)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Base : TagHelper
    {
        [HtmlAttributeName("href")]
        public string Href { get; set; }
        public override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("base", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(Href))
                {
                    // The GUID is joined with "&" when the href already has a query and with "?"
                    // otherwise, so "~/app/" becomes "/app/?v=<guid>". Unlike the anchor check,
                    // "#" is only accepted as the whole value, and mailto:/tel: are not accepted.
                    if (VerifyUrl(Href))
                        output.Attributes.SetAttribute("href", Href.TrimStart('~').Replace("..","") + (Href.Contains('?') ? "&v=" : "?v=") + Guid.NewGuid().ToString());
                    else
                        output.Attributes.SetAttribute("href", "/" + Href + (Href.Contains('?') ? "&v=" : "?v=") + Guid.NewGuid().ToString());
                }
            }
            return Task.CompletedTask;
        }
        private bool VerifyUrl(string url)
        {
            bool isValid = false;
            if (url.StartsWith("/") || url.StartsWith("~") || url.StartsWith(".")
                || url.Contains("https", StringComparison.OrdinalIgnoreCase)
                || url.Contains("http", StringComparison.OrdinalIgnoreCase)
                || url.Contains("data:image/png;base64,", StringComparison.OrdinalIgnoreCase)
                || url.Equals("#")
                || url.Contains("www", StringComparison.OrdinalIgnoreCase))
            {
                isValid = true;
            }
            return isValid;
        }
    }
}
