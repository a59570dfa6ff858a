/*
 * Turns a custom bottom element into an element named by its tagname attribute. It copies id,
 * class and style onto that element only when they have a value, and it passes the element's
 * children through unchanged.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace HtmlTagHelper
{
    [HtmlTargetElement("bottom", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Bottom : TagHelper
    {
        [HtmlAttributeName("class")]
        public string Class { get; set; }

        [HtmlAttributeName("id")]
        public string Id { get; set; }

        [HtmlAttributeName("tagname")]
        public string TagName { get; set; }

        [HtmlAttributeName("style")]
        public string Style { get; set; }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (string.Equals(context.TagName, "bottom", StringComparison.OrdinalIgnoreCase))
            {
                // A missing or empty tagname leaves TagName empty, and Razor then drops the
                // wrapper and writes only the children.
                output.TagName = string.IsNullOrEmpty(TagName) ? string.Empty : TagName;
                await NullAttribute("id", Id, output);
                await NullAttribute("class", Class, output);
                await NullAttribute("style", Style, output);
                output.TagMode = TagMode.StartTagAndEndTag;

            }
        }
        /// <summary>
        /// Sets the attribute only for a non-empty value, so a blank attribute is not carried to
        /// the output. It finishes synchronously and returns an already completed task.
        /// </summary>
        public Task NullAttribute(string name, string value, TagHelperOutput output)
        {
            if (!string.IsNullOrEmpty(value))
            {
                output.Attributes.SetAttribute(name, value);
            }

            return Task.CompletedTask;
        }
    }
}
