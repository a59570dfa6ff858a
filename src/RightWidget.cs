/*
 * Renders the right-hand widgets from the cached layout. One shared copy of the child markup is
 * filled for each titled widget with its title, description and admin links, and a snapshot of
 * that markup is appended each time. The result is wrapped in the element named by tagname, or
 * emitted bare, with non-empty id, class and style copied over. Any exception while building the
 * list stops further widgets from being added.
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
    [HtmlTargetElement("rightwidget", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class RightWidget : TagHelper
    {
        public IWidgetMemoryCache WidgetMemoryCache;

        [HtmlAttributeName("name")]
        public string Name { get; set; }

        [HtmlAttributeName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Fetches the layout afresh on each access, blocking on the cache task.
        /// </summary>
        private IEnumerable<LordetixTechnologies.BloggerDotCore.Widget> Right => WidgetMemoryCache.GetLayout().Result.RightWidget;

        [HtmlAttributeName("class")]
        public string Class { get; set; }

        [HtmlAttributeName("id")]
        public string Id { get; set; }

        [HtmlAttributeName("tagname")]
        public string TagName { get; set; }

        [HtmlAttributeName("style")]
        public string Style { get; set; }

        public RightWidget(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (string.Equals(context.TagName, "rightwidget", StringComparison.OrdinalIgnoreCase))
            {
                StringBuilder htmlBuilder = new StringBuilder();
                var childContent = await output.GetChildContentAsync(true);
                string children = childContent.GetContent();

                var Document = HtmlDocument.CreateFromHtmlContent(children, true);

                try
                {
                    if (Right != null && Right.Count() > 0)
                    {
                        int index = 0;
                        // Document is reused across iterations, so each pass overwrites the same
                        // name, description and link elements before HtmlString is read. Elements
                        // the loop never touches keep their template values.
                        foreach (var widget in Right)
                        {
                            if (!string.IsNullOrEmpty(widget.Title))
                            {
                                Document.ReplaceContentById("name", widget.Title);
                                Document.ReplaceContentById("description", widget.Description);

                                Document.SetAttribute("addlink", "href", HttpUtility.UrlPathEncode("/admin/widgets/right"));
                                // index counts only widgets with a title, so for widgets A,
                                // untitled, B the remove links end in /right/0 and /right/1.
                                Document.SetAttribute("removelink", "href", HttpUtility.UrlPathEncode("/admin/removewidget/right/" + index.ToString()));
                                htmlBuilder.AppendLine(Document.HtmlString);

                                index++;
                            }
                        }
                    }
                }
                catch
                {
                    // Whatever was appended before the exception is kept, since the builder is not
                    // cleared.
                    htmlBuilder.AppendLine(string.Empty);
                }
                // Set after the loop. An empty name emits only the content, with no wrapping
                // element.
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
