/*
 * Renders a layoutwidget element as the tag named in its tagname attribute, or as a div by
 * default, and copies id, class and style across. These attributes are bound to properties, so
 * Razor drops them from the output and they must be written back here.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [EditorBrowsable(EditorBrowsableState.Always)]
    [HtmlTargetElement("layoutwidget", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class LayoutWidget : TagHelper
    {
        [HtmlAttributeName("class")]
        public string Class { set; get; }

        [HtmlAttributeName("id")]
        public string Id { set; get; }

        [HtmlAttributeName("tagname")]
        public string TagName { set; get; }

        [HtmlAttributeName("style")]
        public string Style { set; get; }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (string.Equals(context.TagName, "layoutwidget", StringComparison.OrdinalIgnoreCase))
            {
                // Example: <layoutwidget class="w"> renders as <div class="w">, while
                // tagname="section" gives <section class="w">.
                output.TagName = string.IsNullOrEmpty(TagName) ? "div" : TagName;
                await NullAttribute("id", Id, output);
                await NullAttribute("class", Class, output);
                await NullAttribute("style", Style, output);
                output.TagMode = TagMode.StartTagAndEndTag;
            }
        }

        /// <summary>
        /// Skips null or empty values so that no blank attribute is emitted; SetAttribute replaces
        /// any attribute of the same name.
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
