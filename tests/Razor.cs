using HtmlTagHelper;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.Caching.Memory;
using Stubs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    /// <summary>
    /// Runs a tag helper as Razor does: bound attributes are already set on the helper, the
    /// element's child markup is its template, and the output is written as the page gets it.
    /// </summary>
    public static class Razor
    {
        public static WidgetMemoryCache NewCache() =>
            new WidgetMemoryCache(new MemoryCacheData(new MemoryCache(new MemoryCacheOptions())));

        public static async Task<string> Render(TagHelper helper, string tagName, string template = "", TagHelperAttributeList attributes = null)
        {
            attributes ??= new TagHelperAttributeList();
            var context = new TagHelperContext(tagName, attributes, new Dictionary<object, object>(), Guid.NewGuid().ToString());
            var output = new TagHelperOutput(tagName, new TagHelperAttributeList(attributes), (_, _) =>
                Task.FromResult<TagHelperContent>(new DefaultTagHelperContent().SetHtmlContent(template)));
            helper.Init(context);
            await helper.ProcessAsync(context, output);
            if (!output.IsContentModified)
            {
                output.Content.SetHtmlContent(await output.GetChildContentAsync());
            }
            using var writer = new StringWriter();
            output.WriteTo(writer, HtmlEncoder.Default);
            return writer.ToString();
        }
    }
}
