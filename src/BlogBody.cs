/*
 * Expands a blogbody element into one copy of its inner HTML template per post from the widget
 * cache. It renders a single copy when ds-index is set, and a centred "no keywords found"
 * paragraph when there are no posts. The Labels property supplies the cached posts, trimmed to
 * ds-count. ExcludeLabelName drops posts whose label name is listed in ds-label-exclude.
 * DocumentTag fills id-tagged template elements with title, content, images, links, author and
 * dates. The final HTML then has "#name" placeholders swapped for the label name.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.Extension;

using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Text;
using System.Linq;
using System.Threading.Tasks;

namespace HtmlTagHelper
{

    [HtmlTargetElement("blogbody", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class BlogBody : TagHelper
    {

        public IWidgetMemoryCache WidgetMemoryCache;

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        [HtmlAttributeName("widget")]
        public string Widget { get; set; }

        [HtmlAttributeName("ds-index")]
        public int? Index { get; set; }

        [HtmlAttributeName("ds-title-length")]
        public int? TitleLength { get; set; }

        [HtmlAttributeName("ds-content-length")]
        public int? ContentLength { get; set; }

        [HtmlAttributeName("ds-label-exclude")]
        public string Exclude { get; set; }

        [HtmlAttributeName("ds-count")]
        public int? Count { get; set; }

        public BlogBody(IWidgetMemoryCache widgetMemoryCache)
        {
            this.WidgetMemoryCache = widgetMemoryCache;
        }

        /// <summary>
        /// Calls GetPostBody up to twice per read, blocking on .Result each time. Returns null when
        /// the cache has no post list. Otherwise it takes the first Count posts when Count is set,
        /// or all of them.
        /// </summary>
        public IEnumerable<ViewPost> Labels => this.WidgetMemoryCache.GetPostBody().Result is null ? null : 
            (!Count.HasValue ? this.WidgetMemoryCache.GetPostBody().Result : this.WidgetMemoryCache.GetPostBody().Result.Take(Count.Value));

        public async override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            output.TagName = string.Empty;
            var htmlBuilder = new StringBuilder();

            if (context.TagName.Equals("blogbody", StringComparison.OrdinalIgnoreCase))
            {              
                var childContent = await output.GetChildContentAsync();
                string children = childContent.GetContent();
                LordetixTechnologies.Extension.HtmlDocument Document = LordetixTechnologies.Extension.HtmlDocument.CreateFromHtmlContent(children, true);
       
                // A non-empty exclude list filters Labels. If that yields null, because Labels
                // itself was null, it falls back to Labels, which is then also null and leads to
                // the "no keywords found" message.
                IEnumerable<ViewPost> NewLabels = !string.IsNullOrEmpty(Exclude) ? ExcludeLabelName(Exclude) ?? Labels : Labels;
            
                string result = string.Empty;
                try
                {
                    if (NewLabels!=null && NewLabels.Count() > 0)
                    {
                        if (Index == null)
                        {
                            foreach (ViewPost label in NewLabels)
                            {
                                // A fresh parse of the template per post keeps each copy's
                                // replacements independent. Title and content lengths are passed
                                // through so DocumentTag can apply its defaults.
                                result = DocumentTag(LordetixTechnologies.Extension.HtmlDocument.CreateFromHtmlContent(children, true), label, TitleLength, ContentLength);
                                htmlBuilder.AppendLine(result);
                            }
                        }
                        else
                        {
                            ViewPost[] labelArray = NewLabels.ToArray();
                            // Zero-based index into the filtered list. An out-of-range value
                            // throws, and the catch below leaves only what was appended before the
                            // failure.
                            result = DocumentTag(Document, labelArray[Index.Value], TitleLength, ContentLength);
                            htmlBuilder.AppendLine(result);
                        }
                    }
                    else {
                        if (NewLabels == null || NewLabels.Count() == 0)
                        {
                            htmlBuilder.AppendLine("<p style=\"text-align: center; color: black;\">no keywords found </p>");
                        }
                    }
                }
                catch
                {
                    htmlBuilder.AppendLine("");
                }
                Microsoft.AspNetCore.Html.IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);

                output.Attributes.Clear();

            }
        }
        public static string DocumentTag(LordetixTechnologies.Extension.HtmlDocument Document, ViewPost label, int? titleLength, int? contentLength)
        {
            // Title is cut to ds-title-length characters, or 120 when unset. Content is cut to
            // ds-content-length, or 200.
            Document.ReplaceContentById("title", label.Title.StringLength(!titleLength.HasValue ? 120 : titleLength.Value));
            Document.ReplaceContentById("name", label.Name);
            Document.ReplaceContentById("content", label.Content.StringLength(!contentLength.HasValue ? 200 : contentLength.Value));
            // With no post image, a 1000×1000 black monospace image of the title's first character
            // is generated and embedded as base64. The same fallback is computed again for the
            // imagelink href.
            Document.SetAttribute("image", "src", label.PostImage ?? (label.Title.FirstOrDefault().ToString().CreateImageText(1000, 1000, fontFamily: System.Drawing.FontFamily.GenericMonospace, color: Color.Black).ToArray()).ConvertToImageBase64());
            Document.SetAttribute("imagelink", "href", label.PostImage ?? (label.Title.FirstOrDefault().ToString().CreateImageText(1000, 1000, fontFamily: System.Drawing.FontFamily.GenericMonospace, color: Color.Black).ToArray()).ConvertToImageBase64());
            Document.SetAttribute("video", "src", label.PostVideo);
            Document.SetAttribute("audio", "src", label.PostAudio);
            // Post links are /{label}/{title link}/{post id} with both text segments URL-encoded.
            // Name "tech", TitleLink "my-post" and PostId "42" give "/tech/my-post/42". The five
            // link ids get identical values.
            Document.SetAttribute("link", "href", System.Web.HttpUtility.UrlPathEncode($"/{System.Web.HttpUtility.UrlEncode(label.Name)}/{System.Web.HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            Document.SetAttribute("link1", "href", System.Web.HttpUtility.UrlPathEncode($"/{System.Web.HttpUtility.UrlEncode(label.Name)}/{System.Web.HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            Document.SetAttribute("link2", "href", System.Web.HttpUtility.UrlPathEncode($"/{System.Web.HttpUtility.UrlEncode(label.Name)}/{System.Web.HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            Document.SetAttribute("link3", "href", System.Web.HttpUtility.UrlPathEncode($"/{System.Web.HttpUtility.UrlEncode(label.Name)}/{System.Web.HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            Document.SetAttribute("link4", "href", System.Web.HttpUtility.UrlPathEncode($"/{System.Web.HttpUtility.UrlEncode(label.Name)}/{System.Web.HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            Document.ReplaceContentById("author", label.Author);
            Document.ReplaceContentById("date", label.FormattedDate);
            Document.ReplaceContentById("commentcount", label.Comments.ToString());
            Document.ReplaceContentById("firstletter", label.TitleFirstLetter);
            Document.ReplaceContentById("id", label.PostId);
            Document.SetAttribute("id", "value", label.PostId);
            // Social links append the post path to whatever href the template already holds, such
            // as a share endpoint ending in "=".
            Document.SetAttribute("sociallink", "href", Document.GetAttributeValue("sociallink", "href") +System.Web.HttpUtility.UrlPathEncode( $"/{System.Web.HttpUtility.UrlEncode(label.Name)}/{System.Web.HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            Document.SetAttribute("sociallink1", "href", Document.GetAttributeValue("sociallink1", "href") + System.Web.HttpUtility.UrlPathEncode($"/{System.Web.HttpUtility.UrlEncode(label.Name)}/{System.Web.HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            Document.SetAttribute("sociallink2", "href", Document.GetAttributeValue("sociallink2", "href") +System.Web.HttpUtility.UrlPathEncode( $"/{System.Web.HttpUtility.UrlEncode(label.Name)}/{System.Web.HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            Document.SetAttribute("sociallink3", "href", Document.GetAttributeValue("sociallink3", "href") +System.Web.HttpUtility.UrlPathEncode( $"/{System.Web.HttpUtility.UrlEncode(label.Name)}/{System.Web.HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            Document.SetAttribute("sociallink4", "href", Document.GetAttributeValue("sociallink4", "href") +System.Web.HttpUtility.UrlPathEncode( $"/{System.Web.HttpUtility.UrlEncode(label.Name)}/{System.Web.HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            Document.ReplaceContentById("time", HtmlStringExtension.GetCurrentTimeString(label.Date, DateTime.Now));
            // Only quoted whole attribute values are replaced. With label "tech", "#name" becomes
            // "tech" and "##name" becomes "#tech". The first pattern cannot match inside "##name",
            // because there the quote is followed by two hashes, so the order of the two calls
            // does not matter.
            return Document.HtmlString.Replace("\"#name\"", "\"" + label.Name+"\"").Replace("\"##name\"","\"#"+label.Name+"\"");
        }

        private IEnumerable<ViewPost> ExcludeLabelName(string LabelName)
        {
            // The exclude list is lower-cased, split on commas, trimmed and stripped of empty
            // entries, so "News, Tech," yields "news" and "tech". Matching is a whole-name
            // comparison, ignoring case.
            string[] LabelNames = LabelName.ToLower().Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return Labels?.Where(x => !LabelNames.Contains(x.Name.ToLower()));
        }
    }

}
