/*
 * Builds the admin list of available widgets from the cache. The child markup is parsed once as a
 * template and serialized once for each titled widget, with its title and description in upper
 * case and an add link. The target position is read from the template itself, so one template
 * decides where every listed widget is added. No wrapper element is written, and the copies
 * replace the original child content.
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
    [HtmlTargetElement("listwidgets", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class ListWidgets : TagHelper
    {
        [HtmlAttributeName("name")]
        public string Name { set; get; }

        [HtmlAttributeName("description")]
        public string Description { set; get; }

        public IWidgetMemoryCache WidgetMemoryCache;


        public ListWidgets(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }



        /// <summary>
        /// Blocks on GetWidget().Result on every access; one render reads this up to three times.
        /// </summary>
        private IEnumerable<LordetixTechnologies.BloggerDotCore.Widget> Widgets
        {
            get
            {
                return WidgetMemoryCache.GetWidget().Result;
            }
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("listwidgets", StringComparison.OrdinalIgnoreCase))
            {
                output.TagName = string.Empty;
                var htmlBuilder = new System.Text.StringBuilder();
                try
                {
                    if (Widgets != null && Widgets.Count() > 0)
                    {
                        // Child content is read only when there is something to list, so with no
                        // widgets the element renders empty.
                        TagHelperContent childContent = await output.GetChildContentAsync();
                        string children = childContent.GetContent();
                        HtmlDocument Document = HtmlDocument.CreateFromHtmlContent(children, true);
                        // Reads the value attribute of the position element. For position "left",
                        // Name "x" and WidgetName "y", the add link becomes
                        // /admin/addwidget/left/x/y.
                        string position = Document.GetAttributeValue("position", "value", null);
                        foreach (LordetixTechnologies.BloggerDotCore.Widget widget in Widgets)
                        {
                            if (!string.IsNullOrEmpty(widget.Title))
                            {
                                Document.ReplaceContentById("name", widget.Title.ToUpperInvariant());
                                // A null Description throws here; the catch below then ends the
                                // list and keeps the copies already appended.
                                Document.ReplaceContentById("description", widget.Description.ToUpperInvariant());
                                Document.SetAttribute("link", "href", HttpUtility.UrlPathEncode("/admin/addwidget/" + position + "/" + widget.Name + "/" + widget.WidgetName));
                                // The same document is overwritten on each pass, so serializing
                                // now captures this widget's values before the next one replaces
                                // them.
                                htmlBuilder.AppendLine(Document.HtmlString);
                            }
                        }
                    }
                }
                catch
                {
                    htmlBuilder.AppendLine(string.Empty);
                }
                IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);
                // Clears any unbound attributes that were written on the element, so none are
                // carried into the output.
                output.Attributes.Clear();
            }
        }
    }
}
