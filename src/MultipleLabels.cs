/*
 * Renders the child markup of a multiplelabels element for each distinct label name in the cached
 * posts, or for one label chosen by ds-index, and writes the output in place of the element. The
 * Labels property collapses cached posts to one post per Name, and ExcludeLabelName filters out
 * names listed in ds-label-exclude. ProcessAsync then fills a fresh copy of the template for each
 * remaining post with its title, content, media, links, author and dates. Text matches on "#name"
 * and "##name" splice the label name into the serialized HTML. Failures inside the rendering step
 * yield a blank line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.ComponentModel;
using LordetixTechnologies.Extension;
using LordetixTechnologies.BloggerDotCore;
using Microsoft.Extensions.Caching.Memory;

namespace HtmlTagHelper
{
    [HtmlTargetElement("multiplelabels", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class MultipleLabels : TagHelper
    {
        [HtmlAttributeName("widget")]
        public string Widget { get; set; }

        /// <summary>
        /// Zero-based position in the label sequence after Count and exclusion are applied; when
        /// absent every label is rendered.
        /// </summary>
        [HtmlAttributeName("ds-index")]
        public int? Index { get; set; }

        /// <summary>
        /// Caps how many distinct label names Labels returns, taken from the front of the sequence
        /// rather than the end.
        /// </summary>
        [HtmlAttributeName("ds-count")]
        public int? Count { get; set; }

        /// <summary>
        /// Passed to StringLength for the title; 120 is used when the attribute is missing.
        /// </summary>
        [HtmlAttributeName("ds-title-length")]
        public int? TitleLength { get; set; }

        /// <summary>
        /// Passed to StringLength for the content; 200 is used when missing.
        /// </summary>
        [HtmlAttributeName("ds-content-length")]
        public int? ContentLength { get; set; }

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]

        public string Description { get; set; }
        /// <summary>
        /// Comma-separated label names to leave out, compared case-insensitively after trimming.
        /// </summary>
        [HtmlAttributeName("ds-label-exclude")]
        public string Exclude { get; set; }

        /// <summary>
        /// Injected cache; each read of Labels calls GetPostData and blocks on Result.
        /// </summary>
        public IWidgetMemoryCache WidgetMemoryCache;

        public MultipleLabels(IWidgetMemoryCache widgetMemoryCache)
        {
            WidgetMemoryCache = widgetMemoryCache;
        }

        /// <summary>
        /// GroupBy keeps first-appearance order and FirstOrDefault takes the earliest post of each
        /// name. Posts named A, B, A, C therefore become three items for A, B and C, and with Count
        /// 2 only A and B remain. Returns null when the cache holds no data.
        /// </summary>
        private IEnumerable<LordetixTechnologies.BloggerDotCore.ViewPost> Labels
        {
            get
            {
                if (WidgetMemoryCache.GetPostData().Result == null)
                    return null;
                else if(!Count.HasValue)
                    return WidgetMemoryCache.GetPostData().Result?.GroupBy(x=>x.Name).Select(x => x.FirstOrDefault());
                else
                    return WidgetMemoryCache.GetPostData().Result?.GroupBy(x => x.Name).Select(x => x.FirstOrDefault()).Take(Count.Value);
            }
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("multiplelabels", System.StringComparison.OrdinalIgnoreCase))
            {
                // An empty TagName suppresses the multiplelabels element itself, so only the
                // rendered copies are written.
                output.TagName = string.Empty;
                StringBuilder htmlBuilder = new StringBuilder();
                var childContent = await output.GetChildContentAsync();
                var children = childContent.GetContent();
                HtmlDocument Document = HtmlDocument.CreateFromHtmlContent(children);
                // Labels or ExcludeLabelName is called here, before the try, so the blocking cache
                // read happens outside the catch below. The result is a deferred query, so Count()
                // and the later enumeration each run the grouping again.
                var NewLabels = string.IsNullOrEmpty(Exclude) ? Labels : ExcludeLabelName(Exclude);
                string result = string.Empty;
                try
                {
                    if (NewLabels != null && NewLabels.Count() > 0)
                    {
                        switch (Index)
                        {
                            case null:
                                foreach (var label in NewLabels)
                                {
                                    // The template is parsed again for every label because later
                                    // steps append to existing hrefs. Reusing one document would
                                    // carry the previous label's path into the next label's social
                                    // links.
                                    Document = HtmlDocument.CreateFromHtmlContent(children);
                                    Document.ReplaceContentById("title", label.Title.StringLength(!TitleLength.HasValue ? 120 : TitleLength.Value));
                                    Document.ReplaceContentById("name", label.Name);
                                    Document.ReplaceContentById("content", label.Content.StringLength(!ContentLength.HasValue ? 200 : ContentLength.Value));
                                    // A missing PostImage falls back to an image generated from
                                    // the title's first character. An empty title gives the
                                    // default char, and a null title throws into the catch. The
                                    // image and imagelink lines each generate their own copy.
                                    Document.SetAttribute("image", "src", label.PostImage ?? ImageExtension.CreateImageText(label.Title.FirstOrDefault().ToString(), 1000, 1000, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0f, 0f), 1000f, null).ToArray().ConvertToImageBase64());
                                    Document.SetAttribute("imagelink","href", label.PostImage ?? ImageExtension.CreateImageText(label.Title.FirstOrDefault().ToString(), 1000, 1000, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0f, 0f), 1000f, null).ToArray().ConvertToImageBase64());
                                    Document.SetAttribute("video", "src", label.PostVideo);
                                    Document.SetAttribute("audio", "src", label.PostAudio);
                                    // UrlEncode escapes the name first, so C# Tips becomes
                                    // /label/C%23+Tips before UrlPathEncode runs over the whole
                                    // path. All five link ids get the same href.
                                    Document.SetAttribute("link", "href", System.Web.HttpUtility.UrlPathEncode("/label/" + System.Web.HttpUtility.UrlEncode(label.Name)));
                                    Document.SetAttribute("link1", "href", System.Web.HttpUtility.UrlPathEncode("/label/" + System.Web.HttpUtility.UrlEncode(label.Name)));
                                    Document.SetAttribute("link2", "href", System.Web.HttpUtility.UrlPathEncode("/label/" + System.Web.HttpUtility.UrlEncode(label.Name)));
                                    Document.SetAttribute("link3", "href", System.Web.HttpUtility.UrlPathEncode("/label/" + System.Web.HttpUtility.UrlEncode(label.Name)));
                                    Document.SetAttribute("link4", "href", System.Web.HttpUtility.UrlPathEncode("/label/" + System.Web.HttpUtility.UrlEncode(label.Name)));
                                    Document.ReplaceContentById("author", label.Author);
                                    Document.ReplaceContentById("date", label.FormattedDate);
                                    Document.ReplaceContentById("commentcount", label.Comments.ToString());
                                    Document.ReplaceContentById("firstletter", label.TitleFirstLetter);
                                    Document.ReplaceContentById("id", label.PostId);
                                    // Appends /name/titlelink/postid to whatever href the template
                                    // already holds. A template href of /post with name News,
                                    // TitleLink hello and PostId 42 becomes /post/News/hello/42.
                                    Document.SetAttribute("sociallink", "href", Document.GetAttributeValue("sociallink", "href") + System.Web.HttpUtility.UrlPathEncode("/" + System.Web.HttpUtility.UrlEncode(label.Name) + "/" + System.Web.HttpUtility.UrlEncode(label.TitleLink) + "/" + label.PostId));
                                    Document.SetAttribute("sociallink1", "href", Document.GetAttributeValue("sociallink1", "href") + System.Web.HttpUtility.UrlPathEncode("/" + System.Web.HttpUtility.UrlEncode(label.Name) + "/" + System.Web.HttpUtility.UrlEncode(label.TitleLink) + "/" + label.PostId));
                                    Document.SetAttribute("sociallink2", "href", Document.GetAttributeValue("sociallink2", "href") + System.Web.HttpUtility.UrlPathEncode("/" + System.Web.HttpUtility.UrlEncode(label.Name) + "/" + System.Web.HttpUtility.UrlEncode(label.TitleLink) + "/" + label.PostId));
                                    Document.SetAttribute("sociallink3", "href", Document.GetAttributeValue("sociallink3", "href") + System.Web.HttpUtility.UrlPathEncode("/" + System.Web.HttpUtility.UrlEncode(label.Name) + "/" + System.Web.HttpUtility.UrlEncode(label.TitleLink) + "/" + label.PostId));
                                    Document.SetAttribute("sociallink4", "href", Document.GetAttributeValue("sociallink4", "href") + System.Web.HttpUtility.UrlPathEncode("/" + System.Web.HttpUtility.UrlEncode(label.Name) + "/" + System.Web.HttpUtility.UrlEncode(label.TitleLink) + "/" + label.PostId));
                                    Document.ReplaceContentById("time", HtmlStringExtension.GetCurrentTimeString(label.Date, DateTime.Now));
                                    // Plain text replacement on the finished HTML. An attribute
                                    // written exactly as "#name" becomes the label name in quotes,
                                    // and "##name" becomes the name prefixed with #, so News
                                    // yields "News" and "#News".
                                    result = Document.HtmlString.Replace(@"""#name""", @""""+label.Name +@"""").Replace(@"""##name""",@"""#" + label.Name + @"""");
                                    htmlBuilder.AppendLine(result);
                                }
                                break;
                            default:
                                // Renders only the label at Index, using the document parsed
                                // before the switch since it is filled just once. An out-of-range
                                // or negative Index throws and ends in the catch. Besides the
                                // loop's substitutions, this branch also sets the value attribute
                                // of the id element.
                                var labelArray = NewLabels.ToArray();
                                Document.ReplaceContentById("title", labelArray[Index.Value].Title.StringLength(!TitleLength.HasValue ? 120 : TitleLength.Value));
                                Document.ReplaceContentById("name", labelArray[Index.Value].Name);
                                Document.ReplaceContentById("content", labelArray[Index.Value].Content.StringLength(!ContentLength.HasValue ? 200 : ContentLength.Value));
                                Document.SetAttribute("image", "src", labelArray[Index.Value].PostImage ?? ImageExtension.CreateImageText(labelArray[Index.Value].Title.FirstOrDefault().ToString(), 1000, 1000, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0f, 0f), 1000f, null).ToArray().ConvertToImageBase64());
                                Document.SetAttribute("video", "src", labelArray[Index.Value].PostVideo);
                                Document.SetAttribute("audio", "src", labelArray[Index.Value].PostAudio);
                                Document.SetAttribute("link", "href", System.Web.HttpUtility.UrlPathEncode("/label/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].Name)));
                                Document.SetAttribute("link1", "href", System.Web.HttpUtility.UrlPathEncode("/label/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].Name)));
                                Document.SetAttribute("link2", "href", System.Web.HttpUtility.UrlPathEncode("/label/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].Name)));
                                Document.SetAttribute("link3", "href", System.Web.HttpUtility.UrlPathEncode("/label/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].Name)));
                                Document.SetAttribute("link4", "href", System.Web.HttpUtility.UrlPathEncode("/label/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].Name)));
                                Document.ReplaceContentById("author", labelArray[Index.Value].Author);
                                Document.ReplaceContentById("date", labelArray[Index.Value].FormattedDate);
                                Document.ReplaceContentById("commentcount", labelArray[Index.Value].Comments.ToString());
                                Document.ReplaceContentById("firstletter", labelArray[Index.Value].TitleFirstLetter);
                                Document.ReplaceContentById("id", labelArray[Index.Value].PostId);
                                Document.SetAttribute("id", "value", labelArray[Index.Value].PostId);
                                Document.SetAttribute("sociallink", "href", Document.GetAttributeValue("sociallink", "href") + System.Web.HttpUtility.UrlPathEncode("/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].Name) + "/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].TitleLink) + "/" + labelArray[Index.Value].PostId));
                                Document.SetAttribute("sociallink1", "href", Document.GetAttributeValue("sociallink1", "href") + System.Web.HttpUtility.UrlPathEncode("/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].Name) + "/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].TitleLink) + "/" + labelArray[Index.Value].PostId));
                                Document.SetAttribute("sociallink2", "href", Document.GetAttributeValue("sociallink2", "href") + System.Web.HttpUtility.UrlPathEncode("/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].Name) + "/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].TitleLink) + "/" + labelArray[Index.Value].PostId));
                                Document.SetAttribute("sociallink3", "href", Document.GetAttributeValue("sociallink3", "href") + System.Web.HttpUtility.UrlPathEncode("/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].Name) + "/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].TitleLink) + "/" + labelArray[Index.Value].PostId));
                                Document.SetAttribute("sociallink4", "href", Document.GetAttributeValue("sociallink4", "href") + System.Web.HttpUtility.UrlPathEncode("/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].Name) + "/" + System.Web.HttpUtility.UrlEncode(labelArray[Index.Value].TitleLink) + "/" + labelArray[Index.Value].PostId));
                                Document.ReplaceContentById("time", HtmlStringExtension.GetCurrentTimeString(labelArray[Index.Value].Date, DateTime.Now));
                                // Same "#name" and "##name" replacement as the loop, applied to
                                // this single label.
                                result = Document.HtmlString.Replace(@"""#name""", @"""" + labelArray[Index.Value].Name + @"""").Replace(@"""##name""", @"""#" + labelArray[Index.Value].Name + @"""");
                                htmlBuilder.AppendLine(result);
                                break;
                        }

                    }
                }
                catch
                {
                    // Any failure appends only a blank line; labels already appended by the loop
                    // remain in the output.
                    htmlBuilder.AppendLine(string.Empty);
                }
                IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);
                output.Attributes.Clear();
            }

        }

        /// <summary>
        /// Splits the list on commas, dropping empty entries and trimming spaces, then filters
        /// Labels by lowercased name. "News, Tech,," gives news and tech, so a label named TECH is
        /// excluded. Because Labels applies Count before this filter, Count 5 with one of those
        /// five excluded renders four labels. Returns null when Labels is null.
        /// </summary>
        private IEnumerable<LordetixTechnologies.BloggerDotCore.ViewPost> ExcludeLabelName(string LabelName)
        {
            string[] LabelNames = LabelName.ToLower().Split(",", System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
            return Labels?.Where(x=>!LabelNames.Contains(x.Name.ToLower()));
        }
    }
}
