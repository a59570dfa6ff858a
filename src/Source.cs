/*
 * Rewrites the src attribute of source elements so relative file names become root-relative.
 * ProcessAsync classifies the value with VerifyUrl. Values it accepts keep their form, minus a
 * leading tilde and any "..", and all others get a leading slash.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    /// <summary>
    /// src="style.css" TagHelper="/style.css"
    /// src="data:image/png;base64,/jjoiewjljasjljasljlkjsahj" TagHelper="data:image/png;base64,/jjoiewjljasjljasljlkjsahj"
    /// src="https://two.example" TagHelper="https://two.example"
    /// src="~/hello.jpg" TagHelper="/hello.jpg"
    /// </summary>
    [HtmlTargetElement("source", TagStructure = TagStructure.WithoutEndTag)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Source : TagHelper
    {
        [HtmlAttributeName("src")]
        public string Src { get; set; }
        //this is for Tag Helper
        public override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            // A null or empty src leaves the element untouched.
            if (context.TagName.Equals("source", StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrEmpty(Src))
            {
                if (VerifyUrl(Src))
                {
                    // Trimming ~ turns ~/hello.jpg into /hello.jpg, and removing .. turns ../a.png
                    // into /a.png.
                    output.Attributes.SetAttribute("src", Src.TrimStart('~').Replace("..", ""));
                }
                else
                {
                    // Plain names such as style.css fall here and become /style.css.
                    output.Attributes.SetAttribute("src", "/" + Src);
                }
            }

            return Task.CompletedTask;
        }

        private bool VerifyUrl(string url)
        {
            bool isValid = false;
            // A value counts as already usable if it starts with /, ~ or ., contains http or www
            // anywhere in any case, contains the PNG base64 data prefix, or is exactly #.
            if ((url.StartsWith("/") || url.StartsWith("~") || url.StartsWith(".") || url.Contains("https", StringComparison.OrdinalIgnoreCase)
                || url.Contains("http", StringComparison.OrdinalIgnoreCase) || url.Contains("data:image/png;base64,", StringComparison.OrdinalIgnoreCase)
                || url.Equals("#")) || url.Contains("www", StringComparison.OrdinalIgnoreCase))
            {
                isValid = true;
            }
            return isValid;
        }
    }
}
