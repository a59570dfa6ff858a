/*
 * Rewrites every body element so the page shows its own content followed by a cache-busted admin
 * script, a rotated "Preview" banner pinned to the top right, and a centered footer credit
 * paragraph. The original children are read first, the extra markup is appended after them, and
 * the combined string replaces the body content.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using Admin;


namespace HtmlTagHelper
{
    [HtmlTargetElement("body", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class PreviewBody: TagHelper
    {
        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            // The attribute already limits this helper to body, and the comparison ignores case,
            // so BODY or Body also pass.
            if(context.TagName.Equals("body", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = "body";

                // Appending to the awaited child content keeps the page's own markup first and the
                // injected markup last.
                TagHelperContent child = await output.GetChildContentAsync();

                // A new GUID on every render changes the query string each time, so browsers fetch
                // the script again instead of using a cached copy.
                child.AppendHtmlLine(@"<script src=""/adminwwwroot/js/68351234905678945678899543211.js?v="+ Guid.NewGuid().ToString() + @"""></script>");
                child.AppendHtmlLine(@"<div style='display: block; position: absolute; z-index: 9999; border: 1px solid green; background-color: white; top: 0; margin: 0 -30px 0 5px; padding: 5px; transform: rotate(30deg); -ms-transform: rotate(30deg); right: 0; text-align: center; width: 300px;'>");                
                child.AppendHtmlLine(@"<h5 style ='color: black; font-family: Aria; font-size: 18px; font-style: italic; font-weight: bold; margin-top: 5px; letter-spacing: 15px; margin-left: 100px;'> Preview </h5>");
                child.AppendHtmlLine(@"</div>");
                child.AppendHtmlLine(@"<p style=""text-align: center; color: black; "">Powered By DraroTra</p>");
                string childContent = child.GetContent();

                output.Content.SetHtmlContent(childContent);

                // Forces an explicit closing tag even when the body was written self-closing.
                output.TagMode = TagMode.StartTagAndEndTag;
            }
        }
    }
}
