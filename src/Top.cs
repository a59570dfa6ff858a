/*
 * Turns a top element into a tag named by its tagname attribute, or into bare content when that
 * attribute is empty. The id, class and style attributes are copied only when non-empty, and the
 * element is written with start and end tags.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    /// <summary>
    /// Top widget html tagname
    /// </summary>
    [HtmlTargetElement("top", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Top : TagHelper
    {
        [HtmlAttributeName("class")]
        public string Class { set; get; }
        [HtmlAttributeName("id")]
        public string Id { get; set; }
        [HtmlAttributeName("tagname")]
        public string TagName { get; set; }
        [HtmlAttributeName("style")]
        public string Style { get; set; }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (string.Equals(context.TagName, "top", StringComparison.OrdinalIgnoreCase))
            {
                // An empty tag name makes the runtime write only the inner content, without tags
                // or attributes.
                output.TagName = string.IsNullOrEmpty(TagName) ? string.Empty : TagName;
                await NullAttribute("id", Id, output);
                await NullAttribute("class", Class, output);
                await NullAttribute("style", Style, output);
                output.TagMode = TagMode.StartTagAndEndTag;
            }
        }

        /// <summary>
        /// Sets the attribute only for non-empty values, so absent attributes are not written as
        /// empty ones; it runs synchronously and returns a finished task.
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
