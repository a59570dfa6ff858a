/*
 * Fills a Razor ul element's child markup from cached blog data, either as a repeating template or
 * as a single item. ProcessAsync captures the child HTML once. It then sends it to ParentTag for
 * lists (posts, pages, comments, pagination numbers) when ds-parent is set, or to SingleParentTag
 * for one post, page or user profile when ds-single-parent is set. Each item parses a fresh copy
 * of the template and fills the elements marked with ds-* attributes, and the joined HTML becomes
 * the element's content. Data is read synchronously through Task.Result from IWidgetMemoryCache,
 * and from IAccountService for profiles, and any exception leaves the list empty.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Interface;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace HtmlTagHelper
{
    /// <summary>
    /// Targets every ul element in views where the helper is registered, whether written with an
    /// end tag or self-closing, so ProcessAsync must pass plain lists through untouched.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Always)]
    [HtmlTargetElement("ul", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class UnorderedListTagHelper : TagHelper
    {
        /// <summary>
        /// Source of posts, pages, comments, pagination numbers and the current label, post, page
        /// or user name; each lookup blocks on .Result inside the rendering methods.
        /// </summary>
        private readonly IWidgetMemoryCache WidgetMemoryCache;
        /// <summary>
        /// Used only by the "profile" branch of SingleParentTag, to load the user whose name the
        /// cache holds.
        /// </summary>
        private readonly IAccountService AccountService;

        [HtmlAttributeName("ds-name")]
        public String Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public String Description { get; set; }

        [HtmlAttributeName("widget")]
        public String Widget { get; set; }

        /// <summary>
        /// Zero-based position of the one item to render from the final list; when null, every item
        /// is rendered. It is applied after Count and Exclude have narrowed the list.
        /// </summary>
        [HtmlAttributeName("ds-index")]
        public Int32? Index { get; set; }

        /// <summary>
        /// Title character limit passed to StringLength in DocumentTag; null means 120.
        /// </summary>
        [HtmlAttributeName("ds-title-length")]
        public Int32? TitleLength { get; set; }

        /// <summary>
        /// Content character limit passed to StringLength in DocumentTag; null means 200.
        /// </summary>
        [HtmlAttributeName("ds-content-length")]
        public Int32? ContentLength { get; set; }

        /// <summary>
        /// Comma-separated label names whose posts are dropped, matched without regard to case (see
        /// ExcludeLabelName).
        /// </summary>
        [HtmlAttributeName("ds-label-exclude")]
        public String? Exclude { get; set; }

        /// <summary>
        /// How many items to take from the cached source. Comments take the last Count items, every
        /// other source takes the first Count.
        /// </summary>
        [HtmlAttributeName("ds-count")]
        public Int32? Count { get; set; }

        /// <summary>
        /// Selects the list source in ParentTag: body, recent, feature, label, page, comment or
        /// pagination, matched case-sensitively; any other value is treated as a label name to
        /// filter posts by.
        /// </summary>
        [HtmlAttributeName("ds-parent")]
        public String ParentName { get; set; }

        /// <summary>
        /// Selects the single item in SingleParentTag: post, page or profile.
        /// </summary>
        [HtmlAttributeName("ds-single-parent")]
        public String? SingleParent { get; set; }

        /// <summary>
        /// Both services arrive through constructor injection and are kept for the rendering
        /// methods.
        /// </summary>
        public UnorderedListTagHelper(IWidgetMemoryCache widgetMemoryCache, IAccountService accountService)
        {
            this.WidgetMemoryCache = widgetMemoryCache;
            AccountService = accountService;
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            // Guards against being invoked for a tag other than ul; any other tag is left as
            // written.
            if (context.TagName.Equals("ul", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // A ul with none of these attributes is an ordinary list and returns
                    // untouched. Name, Description and Widget are not part of this check, so
                    // setting only those also leaves the list unchanged.
                    if ((Index == null && TitleLength == null && ContentLength == null && Exclude == null && Count == null && ParentName == null && SingleParent == null))
                    {
                        return;
                    }
                    else
                    {
                        output.TagName = "ul";
                        // The child markup is rendered once here and used as the template string
                        // for every item; passing true reuses a cached child result if one exists.
                        var childContent = await output.GetChildContentAsync(true);
                        var children = childContent.GetContent();
                        // The two modes are exclusive. If both ds-parent and ds-single-parent are
                        // set, or neither is (for example only ds-count), no branch runs and
                        // output.Content is not changed.
                        if (ParentName != null && SingleParent == null)
                        {
                            await ParentTag(output, children);
                        }
                        else if (ParentName == null && SingleParent != null)
                        {
                            await SingleParentTag(output, children);
                        }

                        // Forces an explicit end tag so a self-closing ul still has room for the
                        // generated content.
                        output.TagMode = TagMode.StartTagAndEndTag;
                    }
                }
                catch
                {
                    // Any failure while reading data or filling templates, including an Index past
                    // the end of the list, ends here and empties the list content. TagMode is not
                    // set on this path.
                    IHtmlContent htmlResult = new HtmlString(String.Empty);
                    output.Content.SetHtmlContent(htmlResult);
                }
            }
        }

        /// <summary>
        /// Renders a post list with the child template. Exclude is applied first; ExcludeLabelName
        /// returns null only for null input, so the ?? fallback keeps the original sequence. Then
        /// either every post or only the one at Index is rendered. A null or empty result produces
        /// a fixed "no keywords found" paragraph instead of an empty list.
        /// </summary>
        private String LabelsTag(IEnumerable<ViewPost> viewPosts, String children)
        {
            String htmlResult = String.Empty;
            StringBuilder stringBuilder = new StringBuilder();
            var labels = !String.IsNullOrEmpty(Exclude) ? ExcludeLabelName(viewPosts, Exclude) ?? viewPosts : viewPosts;
            if (labels != null && labels.Any())
            {
                if (Index == null)
                {
                    foreach (var label in labels)
                    {
                        htmlResult = DocumentTag(label, children);
                        stringBuilder.AppendLine(htmlResult);
                    }
                }
                else
                {
                    // The sequence is materialised so it can be indexed. For example, Count=5 with
                    // one of those five posts excluded leaves four items, so Index=4 throws and
                    // the catch in ProcessAsync empties the output.
                    var labelArray = labels.ToArray();
                    htmlResult = DocumentTag(labelArray[Index.Value], children);
                    stringBuilder.AppendLine(htmlResult);
                }
            }
            else
            {
                stringBuilder.AppendLine("<p style=\"text-align: center; color: black;\">no keywords found </p>");
            }

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Builds the list for ds-parent. It reads the chosen cached collection, applies Count and
        /// any ordering or grouping, renders each item with the matching Document*Tag method, and
        /// replaces the element content with the joined HTML. The method runs synchronously and
        /// returns a completed Task.
        /// </summary>
        private Task ParentTag(TagHelperOutput output, String children)
        {
            String htmlResult = String.Empty;
            StringBuilder stringBuilder = new StringBuilder();
            switch (ParentName)
            {
                case "body":
                    // Each GetPostBody().Result call in this expression queries the cache again:
                    // once for the null check and once more for the value.
                    var labelsBody = this.WidgetMemoryCache.GetPostBody().Result == null
                        ? null
                        : !Count.HasValue
                            ? this.WidgetMemoryCache.GetPostBody().Result
                            : this.WidgetMemoryCache.GetPostBody().Result.Take(Count.Value);
                    htmlResult = LabelsTag(labelsBody, children);
                    stringBuilder.AppendLine(htmlResult);
                    break;
                case "recent":
                    // Posts are taken in the order the cache returns them; Count keeps the first
                    // Count of them.
                    var labelsRecent = this.WidgetMemoryCache.GetPostData().Result == null
                        ? null
                        : !Count.HasValue
                            ? this.WidgetMemoryCache.GetPostData().Result
                            : this.WidgetMemoryCache.GetPostData().Result.Take(Count.Value);
                    htmlResult = LabelsTag(labelsRecent, children);
                    stringBuilder.AppendLine(htmlResult);
                    break;
                case "feature":
                    // Sorts by Name descending before Count is applied, so Count picks from the
                    // end of the alphabet. For example, labels Art, News and Tech with Count=2
                    // give the Tech and News posts.
                    var labelsFeatures = this.WidgetMemoryCache.GetPostData().Result != null
                            ? Count.HasValue
                                ? this.WidgetMemoryCache.GetPostData().Result.OrderByDescending(x => x.Name).Take(Count.Value)
                                : this.WidgetMemoryCache.GetPostData().Result.OrderByDescending(x => x.Name)
                            : null;
                    htmlResult = LabelsTag(labelsFeatures, children);
                    stringBuilder.AppendLine(htmlResult);
                    break;
                case "label":
                    // Groups posts by Name and keeps the first post of each group, giving one
                    // entry per distinct label. Count then limits how many labels are shown, not
                    // how many posts.
                    var labelsData = this.WidgetMemoryCache.GetPostData().Result == null
                        ? null
                        : !Count.HasValue
                            ? this.WidgetMemoryCache.GetPostData().Result.GroupBy(x => x.Name).Select(x => x.FirstOrDefault())
                            : this.WidgetMemoryCache.GetPostData().Result.GroupBy(x => x.Name).Select(x => x.FirstOrDefault()).Take(Count.Value);
                    htmlResult = LabelsTag(labelsData, children);
                    stringBuilder.AppendLine(htmlResult);
                    break;
                // Pages skip LabelsTag, so Exclude does not apply, and an empty or null page list
                // renders nothing rather than the "no keywords found" paragraph.
                case "page":
                    var pages = this.WidgetMemoryCache.GetPageData().Result == null
                               ? null
                               : !Count.HasValue
                                   ? this.WidgetMemoryCache.GetPageData().Result
                                   : this.WidgetMemoryCache.GetPageData().Result.Take(Count.Value);
                    if (pages != null && pages.Any())
                    {
                        if (Index == null)
                        {
                            foreach (var page in pages)
                            {
                                htmlResult = DocumentPageTag(page, children);
                                stringBuilder.AppendLine(htmlResult);
                            }
                        }
                        else
                        {
                            var pageArray = pages.ToArray();
                            htmlResult = DocumentPageTag(pageArray[Index.Value], children);
                            stringBuilder.AppendLine(htmlResult);
                        }
                    }
                    break;
                case "comment":
                    // TakeLast keeps the newest end of the cached order. For example, ten comments
                    // with Count=3 give comments 8, 9 and 10, still in their original order.
                    var comments = this.WidgetMemoryCache.GetCommentData().Result == null
                               ? null
                               : !Count.HasValue
                                   ? this.WidgetMemoryCache.GetCommentData().Result
                                   : this.WidgetMemoryCache.GetCommentData().Result.TakeLast(Count.Value);
                    if (comments != null && comments.Any())
                    {
                        if (Index == null)
                        {
                            foreach (var comment in comments)
                            {
                                htmlResult = DocumentCommentTag(comment, children);
                                stringBuilder.AppendLine(htmlResult);
                            }
                        }
                        else
                        {
                            var commentArray = comments.ToArray();
                            htmlResult = DocumentCommentTag(commentArray[Index.Value], children);
                            stringBuilder.AppendLine(htmlResult);
                        }

                    }
                    break;
                case "pagination":
                    // The label name is read alongside the numbers because every pagination link
                    // is built under that label's path.
                    var numbers = this.WidgetMemoryCache.GetPagination().Result;
                    var labelName = this.WidgetMemoryCache.GetLabelName().Result;
                    if (numbers != null && numbers.Any())
                    {
                        // A single page number produces no pagination at all, so the list is left
                        // empty when everything fits on one page.
                        if (numbers.Count() > 1)
                        {
                            foreach (var number in numbers)
                            {
                                htmlResult = DocumentPaginationTag(children, number, labelName);
                                stringBuilder.AppendLine(htmlResult);
                            }

                        }
                    }
                    break;
                default:
                    // Any other ds-parent value is treated as a label name and compared without
                    // regard to case, so ds-parent="news" lists posts whose Name is "News", with
                    // Count taking the first matches.
                    var labels = this.WidgetMemoryCache.GetPostData().Result == null
                        ? null
                        : !Count.HasValue
                            ? this.WidgetMemoryCache.GetPostData().Result.Where(x => x.Name.Equals(ParentName, StringComparison.OrdinalIgnoreCase))
                            : this.WidgetMemoryCache.GetPostData().Result.Where(x => x.Name.Equals(ParentName, StringComparison.OrdinalIgnoreCase)).Take(Count.Value);
                    htmlResult = LabelsTag(labels, children);
                    stringBuilder.AppendLine(htmlResult);
                    break;
            }
            IHtmlContent htmlResults = new HtmlString(stringBuilder.ToString());
            output.Content.SetHtmlContent(htmlResults);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fills one copy of the template for a single post. Every call parses children anew, so
        /// values written for one post never leak into the next. The result is plain HTML text that
        /// the caller appends.
        /// </summary>
        private String DocumentTag(ViewPost label, String children)
        {
            HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(children, true);
            htmlDocument.ReplaceContentByAttribute("ds-title", label.Title.StringLength(TitleLength == null ? 120 : TitleLength.Value));
            htmlDocument.ReplaceContentByAttribute("ds-name", label.Name);
            htmlDocument.ReplaceContentByAttribute("ds-content", label.Content.StringLength(ContentLength == null ? 200 : ContentLength.Value));
            // When the post has no image, a generated image is made from the first character of
            // the title by CreateImageText and turned into a base64 string by
            // ConvertToImageBase64. The same fallback is built a second time for ds-imagelink
            // below.
            htmlDocument.SetUnknownAttribute("ds-image", "src", label.PostImage ?? label.Title.FirstOrDefault().ToString().CreateImageText(1000, 1000, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0, 0), 1000)?.ToArray().ConvertToImageBase64());
            htmlDocument.SetUnknownAttribute("ds-imagelink", "href", label.PostImage ?? label.Title.FirstOrDefault().ToString().CreateImageText(1000, 1000, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0, 0), 1000)?.ToArray().ConvertToImageBase64());
            htmlDocument.SetUnknownAttribute("ds-video", "src", label.PostVideo);
            htmlDocument.SetUnknownAttribute("ds-audio", "src", label.PostAudio);

            // ParentName is always set here because DocumentTag is reached only through ParentTag.
            // In the "label" list each entry links to the label's page; in every other list it
            // links to the post itself.
            if (ParentName.Equals("label"))
            {
                // The name is query-encoded first, so characters such as '/' or '#' become %2f and
                // %23 and cannot split the path; UrlPathEncode then handles what remains of the
                // path string.
                htmlDocument.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/label/{HttpUtility.UrlEncode(label.Name)}"));
                htmlDocument.SetUnknownAttribute("ds-link1", "href", HttpUtility.UrlPathEncode($"/label/{HttpUtility.UrlEncode(label.Name)}"));
                htmlDocument.SetUnknownAttribute("ds-link2", "href", HttpUtility.UrlPathEncode($"/label/{HttpUtility.UrlEncode(label.Name)}"));
                htmlDocument.SetUnknownAttribute("ds-link3", "href", HttpUtility.UrlPathEncode($"/label/{HttpUtility.UrlEncode(label.Name)}"));
                htmlDocument.SetUnknownAttribute("ds-link4", "href", HttpUtility.UrlPathEncode($"/label/{HttpUtility.UrlEncode(label.Name)}"));
            }
            else
            {
                // Post links have the shape /{label}/{titleLink}/{postId}, and the same URL is
                // written to the five link markers ds-link to ds-link4 so a template can place it
                // on several elements.
                htmlDocument.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
                htmlDocument.SetUnknownAttribute("ds-link1", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
                htmlDocument.SetUnknownAttribute("ds-link2", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
                htmlDocument.SetUnknownAttribute("ds-link3", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
                htmlDocument.SetUnknownAttribute("ds-link4", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            }
            htmlDocument.ReplaceContentByAttribute("ds-author", label.Author);
            htmlDocument.ReplaceContentByAttribute("ds-date", label.FormattedDate);
            htmlDocument.ReplaceContentByAttribute("ds-comment-count", label.Comments.ToString());
            htmlDocument.ReplaceContentByAttribute("ds-firstletter", label.TitleFirstLetter);
            htmlDocument.ReplaceContentByAttribute("ds-id", label.PostId);
            // ds-id is filled twice: as element text and as a value attribute, so both display
            // elements and form inputs can carry the post id.
            htmlDocument.SetUnknownAttribute("ds-id", "value", label.PostId);
            // Reads whatever href the template already had on the social-link marker, for example
            // a share-service prefix, and writes it back with the post path appended.
            htmlDocument.SetUnknownAttribute("ds-sociallink", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink1", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink1", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink2", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink2", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink3", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink3", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink4", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink4", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            htmlDocument.ReplaceContentByAttribute("ds-time", label.Date.GetCurrentTimeString(DateTime.Now));
            // Quoted attribute values "#name" become the HTML-encoded label name and "##name"
            // become the same name prefixed with '#', letting a template pair an element id with
            // an anchor link that targets it.
            return htmlDocument.HtmlString.Replace(@"""#name""", @$"""{HttpUtility.HtmlEncode(label.Name)}""").Replace(@"""##name""", @$"""#{HttpUtility.HtmlEncode(label.Name)}""");
        }
        /// <summary>
        /// Fills the template for one cached page. Links have the shape /page/{pageName}/{pageId},
        /// and the page name is also written as an id attribute on the ds-id marker.
        /// </summary>
        private String DocumentPageTag(ViewPage page, String children)
        {
            HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(children, true);
            htmlDocument.ReplaceContentByAttribute("ds-name", page.PageName);
            htmlDocument.SetUnknownAttribute("ds-id", "id", page.PageName);
            htmlDocument.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-link1", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-link2", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-link3", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-link4", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.ReplaceContentByAttribute("ds-firstletter", page.TitleFirstLetter);
            htmlDocument.SetUnknownAttribute("ds-sociallink", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink1", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink1", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink2", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink2", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink3", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink3", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink4", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink4", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.ReplaceContentByAttribute("ds-time", page.Date.GetCurrentTimeString(DateTime.Now));
            return htmlDocument.HtmlString.Replace(@"""#name""", @$"""{HttpUtility.HtmlEncode(page.PageName)}""").Replace(@"""##name""", @$"""#{HttpUtility.HtmlEncode(page.PageName)}""");
        }
        /// <summary>
        /// Fills the template for one comment. Content is inserted in full without a length limit,
        /// the first-letter marker is spelled ds-firstLetter here, the avatar is always a generated
        /// 100×100 image of the first letter, and no #name replacement is done.
        /// </summary>
        private String DocumentCommentTag(ViewComment comment, String children)
        {
            HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(children, true);
            htmlDocument.ReplaceContentByAttribute("ds-name", comment.Name);
            htmlDocument.ReplaceContentByAttribute("ds-content", comment.Content);
            htmlDocument.ReplaceContentByAttribute("ds-date", comment.FormattedDate);
            htmlDocument.ReplaceContentByAttribute("ds-firstLetter", comment.NameFirstLetter);
            htmlDocument.ReplaceContentByAttribute("ds-id", comment.CommentId);
            htmlDocument.SetUnknownAttribute("ds-id", "value", comment.CommentId);
            htmlDocument.SetUnknownAttribute("ds-image", "src", comment.NameFirstLetter.CreateImageText(100, 100, FontFamily.GenericMonospace, Color.Black, FontStyle.Italic, new PointF(0, 0), 100)?.ToArray().ConvertToImageBase64());
            htmlDocument.ReplaceContentByAttribute("ds-time", comment.Date.GetCurrentTimeString(DateTime.Now));
            return htmlDocument.HtmlString;
        }
        /// <summary>
        /// Fills the template for one page number. For example, labelName "news" and pageIndex 3
        /// give the link /news/page/3.
        /// </summary>
        private String DocumentPaginationTag(String children, Int32 pageIndex, String labelName)
        {
            HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(children, true);
            htmlDocument.ReplaceContentByAttribute("ds-pageindex", pageIndex.ToString());
            htmlDocument.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(labelName)}/page/{HttpUtility.UrlEncode(pageIndex.ToString())}"));
            return htmlDocument.HtmlString;
        }

        /// <summary>
        /// Fills the template for the single current post held by the cache as a Label. The comment
        /// count comes from the cache rather than from the post. The image is the first image URL
        /// found in the post's own HTML, falling back to a generated first-letter image. Content is
        /// inserted in full.
        /// </summary>
        private String SinglePost(String children, Label label)
        {
            Int32 commentCount = WidgetMemoryCache.GetCommentCount().Result;
            HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(children, true);
            String? image = HtmlDocument.CreateFromHtmlContent(label.Post.Content, false).GetAllUrls(urlType: HtmlUrlType.Image)?.FirstOrDefault();
            htmlDocument.ReplaceContentByAttribute("ds-title", label.Post.Title);
            htmlDocument.ReplaceContentByAttribute("ds-name", label.Name);
            htmlDocument.ReplaceContentByAttribute("ds-content", label.Post.Content);
            htmlDocument.SetUnknownAttribute("ds-image", "src", image ?? label.Post.Title.FirstOrDefault().ToString().CreateImageText(1000, 1000, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0, 0), 1200)?.ToArray().ConvertToImageBase64());
            htmlDocument.SetUnknownAttribute("ds-imagelink", "href", image ?? label.Post.Title.FirstOrDefault().ToString().CreateImageText(1000, 1000, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0, 0), 1200)?.ToArray().ConvertToImageBase64());
            // Unlike DocumentTag, the link slug here is the post title cut to 50 characters by
            // StringLength rather than a stored title link.
            htmlDocument.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-link1", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-link2", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-link3", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-link4", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            htmlDocument.ReplaceContentByAttribute("ds-author", label.Post.Author);
            // The date uses ToLongDateString, so its wording follows the server's current culture.
            htmlDocument.ReplaceContentByAttribute("ds-date", label.Post.PostedDate.ToLongDateString());
            htmlDocument.ReplaceContentByAttribute("ds-firstletter", label.Post.Title?.FirstOrDefault().ToString());
            htmlDocument.ReplaceContentByAttribute("ds-id", label.Post.PostId);
            htmlDocument.SetUnknownAttribute("ds-id", "value", label.Post.PostId);
            htmlDocument.ReplaceContentByAttribute("ds-comment-count", commentCount.ToString());
            htmlDocument.SetUnknownAttribute("ds-sociallink", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink1", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink1", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink2", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink2", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink3", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink3", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink4", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink4", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            htmlDocument.ReplaceContentByAttribute("ds-time", label.Post.PostedDate.GetCurrentTimeString(DateTime.Now));
            return htmlDocument.HtmlString.Replace(@"""#name""", @$"""{HttpUtility.HtmlEncode(label.Name)}""").Replace(@"""##name""", @$"""#{HttpUtility.HtmlEncode(label.Name)}""");
        }
        /// <summary>
        /// Fills the template for the single current page. Its image and link rules match
        /// SinglePost, with the page's own content searched for the first image URL and links of
        /// the shape /page/{title}/{pageId}.
        /// </summary>
        private String SinglePage(String children, Page page)
        {
            HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(children, true);
            String? image = HtmlDocument.CreateFromHtmlContent(page.Content, false).GetAllUrls(urlType: HtmlUrlType.Image)?.FirstOrDefault();
            htmlDocument.ReplaceContentByAttribute("ds-name", page.Title);
            // The ?. operators mean a null title gives a null fallback instead of a generated
            // image.
            htmlDocument.SetUnknownAttribute("ds-image", "src", image ?? page.Title?.FirstOrDefault().ToString().CreateImageText(1200, 1200, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0, 0), 1200)?.ToArray().ConvertToImageBase64());
            htmlDocument.SetUnknownAttribute("ds-imagelink", "href", image ?? page.Title?.FirstOrDefault().ToString().CreateImageText(1200, 1200, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0, 0), 1200)?.ToArray().ConvertToImageBase64());
            htmlDocument.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-link1", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-link2", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-link3", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-link4", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.ReplaceContentByAttribute("ds-id", page.PageId);
            htmlDocument.SetUnknownAttribute("ds-id", "value", page.PageId);
            htmlDocument.ReplaceContentByAttribute("ds-date", page.PageDate.ToLongDateString());
            htmlDocument.ReplaceContentByAttribute("ds-content", page.Content);
            htmlDocument.ReplaceContentByAttribute("ds-firstletter", page.Title?.FirstOrDefault().ToString());
            htmlDocument.SetUnknownAttribute("ds-sociallink", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink1", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink1", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink2", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink2", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink3", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink3", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.SetUnknownAttribute("ds-sociallink4", "href", htmlDocument.GetUnknownAttributeValue("ds-sociallink4", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            htmlDocument.ReplaceContentByAttribute("ds-time", page.PageDate.GetCurrentTimeString(DateTime.Now));
            return htmlDocument.HtmlString.Replace(@"""#name""", @$"""{HttpUtility.HtmlEncode(page.Title)}""").Replace(@"""##name""", @$"""#{HttpUtility.HtmlEncode(page.Title)}""");
        }
        /// <summary>
        /// Fills profile markers with the user's account fields; the stored user image is converted
        /// to a base64 string for the src attribute.
        /// </summary>
        private String ProfileDocumentTag(String children, UserIdentity userIdentity)
        {
            HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(children, true);
            htmlDocument.ReplaceContentByAttribute("ds-username", userIdentity.UserName);
            htmlDocument.ReplaceContentByAttribute("ds-email", userIdentity.Email);
            htmlDocument.ReplaceContentByAttribute("ds-firstname", userIdentity.FirstName);
            htmlDocument.SetUnknownAttribute("ds-userimage", "src", userIdentity.UserImage.ConvertToImageBase64());
            htmlDocument.ReplaceContentByAttribute("ds-lastname", userIdentity.LastName);
            htmlDocument.ReplaceContentByAttribute("ds-phonenumber", userIdentity.PhoneNumber);
            htmlDocument.ReplaceContentByAttribute("ds-date", userIdentity.FormatedDate);
            htmlDocument.ReplaceContentByAttribute("ds-firstletter", userIdentity.FirstLetter);
            htmlDocument.ReplaceContentByAttribute("ds-names", userIdentity.Names);
            htmlDocument.ReplaceContentByAttribute("ds-role", userIdentity.Role);
            return htmlDocument.HtmlString;
        }

        /// <summary>
        /// Renders one item for ds-single-parent, or empty content when the cache has nothing. An
        /// unrecognised value also produces empty content, so the ul is emptied rather than left
        /// with its template.
        /// </summary>
        private Task SingleParentTag(TagHelperOutput output, String children)
        {
            String htmlResult = String.Empty;

            switch (SingleParent)
            {
                case "post":
                    var post = WidgetMemoryCache.GetLabel().Result;
                    if (post != null)
                    {
                        htmlResult = SinglePost(children, post);
                    }
                    break;
                case "page":
                    var page = WidgetMemoryCache.GetPage().Result;
                    if (page != null)
                    {
                        htmlResult = SinglePage(children, page);
                    }
                    break;
                case "profile":
                    // The profile is looked up by the name the cache holds; with no name, the
                    // profile branch renders nothing and AccountService is not called.
                    var name = WidgetMemoryCache.GetUserName().Result;
                    if (!String.IsNullOrEmpty(name))
                    {
                        var user = AccountService.GetUserByName(name).Result;
                        htmlResult = ProfileDocumentTag(children, user);
                    }
                    break;
                default:
                    break;
            }

            IHtmlContent htmlResults = new HtmlString(htmlResult);
            output.Content.SetHtmlContent(htmlResults);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Drops posts whose Name appears in the comma list, comparing both sides in lower case.
        /// For example, "News, Tech,," splits to ["news", "tech"] after trimming and dropping empty
        /// entries, so posts labelled "NEWS" or "tech" are removed. A null input sequence returns
        /// null.
        /// </summary>
        private IEnumerable<ViewPost>? ExcludeLabelName(IEnumerable<ViewPost>? Labels, String LabelName)
        {
            string[] LabelNames = LabelName.ToLower().Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return Labels != null ? Labels.Where(x => !LabelNames.Contains(x.Name.ToLower())) : null;
        }
    }
}
