/*
 * Renders the cached layout's bottom widgets by using the element's child markup as a template for
 * each widget. The template is parsed once into an HtmlDocument. For each widget with a title, the
 * name and description targets are filled, the add and remove links are pointed at the admin
 * widget routes, and the resulting markup is appended. Without a tagname the bottomwidget wrapper
 * itself is dropped, so only the repeated template copies reach the page.
 */
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Text;
using System.ComponentModel;
using LordetixTechnologies.BloggerDotCore;

namespace HtmlTagHelper
{
    [HtmlTargetElement("bottomwidget", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]

    public class BottomWidget : TagHelper
    {
        public IWidgetMemoryCache WidgetMemoryCache;

        public BottomWidget(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        /// <summary>
        /// Every access calls GetLayout and waits synchronously on its result. It yields null when
        /// no layout is cached, and otherwise the layout's BottomWidget sequence.
        /// </summary>
        private IEnumerable<LordetixTechnologies.BloggerDotCore.Widget> Bottom
        {
            get
            {
                return WidgetMemoryCache.GetLayout().Result == null
                    ? null : WidgetMemoryCache.GetLayout().Result.BottomWidget;
            }
        }

        [HtmlAttributeName("class")]
        public string Class { get; set; }

        [HtmlAttributeName("id")]
        public string Id { get; set; }

        [HtmlAttributeName("style")]
        public string Style { get; set; }

        [HtmlAttributeName("tagname")]
        public string TagName { get; set; }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (string.Equals(context.TagName, "bottomwidget", StringComparison.OrdinalIgnoreCase))
            {
                StringBuilder htmlBuilder = new StringBuilder();
                TagHelperContent childContent = await output.GetChildContentAsync();
                string children = childContent.GetContent();

                // The template is parsed once, and the same Document is changed in place for each
                // widget. Each appended copy is therefore its state right after that widget's
                // values were set.
                HtmlDocument Document = HtmlDocument.CreateFromHtmlContent(children, true);

                try
                {
                    // When there is no layout or no widgets, the builder stays empty and the
                    // element renders nothing.
                    if (Bottom != null && Bottom.Count() > 0)
                    {
                        int index = 0;

                        foreach (LordetixTechnologies.BloggerDotCore.Widget widget in Bottom)
                        {
                            // Untitled widgets are skipped without advancing index, so index
                            // counts only the rendered widgets. For example, widgets titled A,
                            // empty and B give remove links ending in 0 and 1.
                            if (!string.IsNullOrEmpty(widget.Title))
                            {
                                Document.ReplaceContentById("name", widget.Title);
                                Document.ReplaceContentById("description", widget.Description);
                                Document.SetAttribute("addlink", "href", HttpUtility.UrlPathEncode("/admin/widgets/bottom"));
                                // The index is appended to the remove route, so each link points
                                // at the widget's position among the rendered widgets.
                                Document.SetAttribute("removelink", "href", HttpUtility.UrlPathEncode("/admin/removewidget/bottom/" + index.ToString()));
                                htmlBuilder.AppendLine(Document.HtmlString);
                                ++index;
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception ends the loop. Markup already appended for earlier widgets is
                    // kept, and one empty line is added.
                    htmlBuilder.AppendLine(string.Empty);
                }

                // Without a tagname the bottomwidget wrapper is dropped, so only the widget copies
                // are written.
                output.TagName = string.IsNullOrEmpty(TagName) ? string.Empty : TagName;
                await NullAttribute("id", Id, output);
                await NullAttribute("class", Class, output);
                await NullAttribute("style", Style, output);
                IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());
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
