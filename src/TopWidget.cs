/*
 * Renders the layout's top widgets by repeating the child template once for each widget that has a
 * title. The template is parsed once. For each widget, its name, description and admin links are
 * written into that same document, and its markup is then appended to a builder. The builder's
 * text becomes the content of a tag named by tagname, with id, class and style copied when set.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace HtmlTagHelper
{
    /// <summary>
    /// Top widget html tagname
    /// </summary>
    [HtmlTargetElement("topwidget", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class TopWidget : TagHelper
    {
        public IWidgetMemoryCache WidgetMemoryCache;
        [HtmlAttributeName("name")]
        public string Name { get; set; }

        [HtmlAttributeName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Blocks on GetLayout each time it is read; the null check, the count and the loop below
        /// each read it again.
        /// </summary>
        IEnumerable<LordetixTechnologies.BloggerDotCore.Widget> Top => WidgetMemoryCache.GetLayout().Result.TopWidget;
        [HtmlAttributeName("class")]
        public string Class { set; get; }
        [HtmlAttributeName("id")]
        public string Id { get; set; }
        [HtmlAttributeName("tagname")]
        public string TagName { get; set; }
        [HtmlAttributeName("style")]
        public string Style { get; set; }

        public TopWidget(IWidgetMemoryCache widgetMemoryCache) => WidgetMemoryCache = widgetMemoryCache;

        //this is for Tag Helper
        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (string.Equals(context.TagName, "topwidget", StringComparison.OrdinalIgnoreCase))
            {
                StringBuilder htmlBuilder = new StringBuilder();
                try
                {
                    if (Top != null && Top.Count() > 0)
                    {
                        int index = 0;
                        var childContent = await output.GetChildContentAsync(true);
                        var children = childContent.GetContent();
                        var Document = HtmlDocument.CreateFromHtmlContent(children, true);
                        foreach (var widget in Top)
                        {
                            // Untitled widgets are skipped and do not advance the index.
                            if (!string.IsNullOrEmpty(widget.Title))
                            {
                                // The same document is overwritten for every widget, so each
                                // appended copy shows only the current widget's values.
                                Document.ReplaceContentById("name", widget.Title);
                                Document.ReplaceContentById("description", widget.Description);
                                Document.SetAttribute("addlink", "href", HttpUtility.UrlPathEncode("/admin/widgets/top/"));
                                // The remove link carries the widget's position among titled
                                // widgets: for widgets A, untitled, B it gives 0 for A and 1 for
                                // B.
                                Document.SetAttribute("removelink", "href", HttpUtility.UrlPathEncode("/admin/removewidget/top/" + index.ToString()));
                                htmlBuilder.AppendLine(Document.HtmlString);
                                index++;
                            }
                        }
                    }
                }
                catch
                {
                    // After an exception, the markup already appended for earlier widgets stays
                    // and rendering continues.
                    htmlBuilder.AppendLine(string.Empty);
                }

                // The tag and attributes are set after the loop, so they apply even when there are
                // no widgets or an error occurred.
                output.TagName = string.IsNullOrEmpty(TagName) ? string.Empty : TagName;
                await NullAttribute("id", Id, output);
                await NullAttribute("class", Class, output);
                await NullAttribute("style", Style, output);
                var htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);
            }
        }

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
