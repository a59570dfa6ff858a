/*
 * Expands the element's child markup once for each left-column widget in the cached layout. Each
 * copy gets the widget's title and description, an add link and a numbered remove link, and all
 * copies are written in the element named by tagname, or with no wrapper without one. The child
 * markup is parsed once, and the same document is edited and serialized for every widget, so each
 * appended string is a snapshot of that widget's edits.
 */
using LordetixTechnologies;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace HtmlTagHelper
{
    [EditorBrowsable(EditorBrowsableState.Always)]
    [HtmlTargetElement("leftwidget", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class LeftWidget : TagHelper
    {
        [HtmlAttributeName("name")]
        public string Name { set; get; }

        [HtmlAttributeName("description")]
        public string Description { set; get; }

        public IWidgetMemoryCache WidgetMemoryCache;


        public LeftWidget(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }



        /// <summary>
        /// Calls GetLayout and blocks on its Result on every access; one render reads this three
        /// times, for the null check, for Count and for the foreach.
        /// </summary>
        private IEnumerable<LordetixTechnologies.BloggerDotCore.Widget> Left
        {
            get
            {
                var layout = WidgetMemoryCache.GetLayout().Result;
                return layout.LeftWidget;
            }
        }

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
            if (string.Equals(context.TagName, "leftwidget", StringComparison.OrdinalIgnoreCase))
            {
                var htmlBuilder = new System.Text.StringBuilder();
                TagHelperContent childContent = await output.GetChildContentAsync();
                string children = childContent.GetContent();
                HtmlDocument Document = HtmlDocument.CreateFromHtmlContent(children, true);
                try
                {
                    if (Left != null && Left.Count() > 0)
                    {
                        // Counts only the widgets that are rendered. With widgets [A, untitled,
                        // B], A gets /admin/removewidget/left/0 and B gets
                        // /admin/removewidget/left/1.
                        int index = 0;
                        foreach (LordetixTechnologies.BloggerDotCore.Widget widget in Left)
                        {
                            if (!string.IsNullOrEmpty(widget.Title))
                            {
                                Document.ReplaceContentById("name", widget.Title);
                                Document.ReplaceContentById("description", widget.Description);
                                Document.SetAttribute("addlink", "href", HttpUtility.UrlPathEncode("/admin/widgets/left"));
                                Document.SetAttribute("removelink", "href", HttpUtility.UrlPathEncode("/admin/removewidget/left/" + index.ToString()));
                                // Serializing here, before the next iteration overwrites the same
                                // targets, is what keeps each widget's values in its own copy.
                                htmlBuilder.AppendLine(Document.HtmlString);
                                index++;
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception in the lookup or the templating is swallowed. Copies appended
                    // before it still render, and if there are none the element renders empty.
                    htmlBuilder.AppendLine(string.Empty);
                }

                // Without a tagname only the built copies are written, with no wrapper, so the id,
                // class and style set below are not rendered.
                output.TagName = string.IsNullOrEmpty(TagName) ? string.Empty : TagName;
                await NullAttribute("id", Id, output);
                await NullAttribute("class", Class, output);
                await NullAttribute("style", Style, output);

                IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());

                // SetHtmlContent writes the built markup without encoding and replaces the
                // original child template.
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
