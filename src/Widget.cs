/*
 * Razor tag helper that makes every widget element render nothing: it clears the tag name, empties
 * the content and sets start-tag-only mode, so neither the wrapper nor its child markup reaches
 * the page.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace HtmlTagHelper
{
    [HtmlTargetElement("widget", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class Widget : TagHelper
    {

        public override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("widget", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;
                output.Content.SetHtmlContent(string.Empty);
                output.TagMode = TagMode.StartTagOnly;
            }


            return Task.CompletedTask;
        }
    }
}
