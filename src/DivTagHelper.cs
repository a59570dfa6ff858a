/*
 * Renders blog content into any div that carries one of the ds-* attributes, using the div's own
 * inner markup as a template. The cache service supplies posts, pages, comments, pagination
 * indexes and the current post, page or user name, and the account service supplies profile data.
 * ProcessAsync reads the child markup once and hands it to ParentTag for lists or SingleParentTag
 * for a single item. Those methods run one Document*, Single* or Profile* filler per item and join
 * the results. Each filler parses a fresh copy of the template and swaps ds-* marked elements for
 * item values.
 */
using LordetixTechnologies;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Interface;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace HtmlTagHelper
{
    /// <summary>
    /// Tag helper bound to every div element. Divs without any of the list or single-item
    /// attributes pass through untouched. The injected services are held in fields and read on each
    /// call.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Always)]
    [HtmlTargetElement("div", TagStructure = TagStructure.NormalOrSelfClosing)]
    public class DivTagHelper : TagHelper
    {
        /// <summary>
        /// Source of every post, page, comment, pagination and current-item lookup; each lookup is
        /// read synchronously through Result.
        /// </summary>
        private IWidgetMemoryCache WidgetMemoryCache;
        /// <summary>
        /// Used only by the profile branch to load a user by the name the cache holds.
        /// </summary>
        private IAccountService AccountService;

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string? Description { get; set; }

        [HtmlAttributeName("widget")]
        public string? Widget { get; set; }

        /// <summary>
        /// Zero-based position of the single item to render after filtering and Count are applied.
        /// When null every item is rendered. A position past the end throws, and the catch in
        /// ProcessAsync then empties the div.
        /// </summary>
        [HtmlAttributeName("ds-index")]
        public int? Index { get; set; }

        /// <summary>
        /// Maximum title length passed to StringLength in DocumentTag; 120 when not set.
        /// </summary>
        [HtmlAttributeName("ds-title-length")]
        public int? TitleLength { get; set; }

        /// <summary>
        /// Maximum content length passed to StringLength in DocumentTag; 200 when not set.
        /// </summary>
        [HtmlAttributeName("ds-content-length")]
        public int? ContentLength { get; set; }

        /// <summary>
        /// Comma-separated label names whose posts are dropped before rendering. The match ignores
        /// case and surrounding spaces, as handled in ExcludeLabelName.
        /// </summary>
        [HtmlAttributeName("ds-label-exclude")]
        public string? Exclude { get; set; }

        /// <summary>
        /// Caps the number of items taken from the source. For comments it keeps the last Count
        /// items rather than the first ones.
        /// </summary>
        [HtmlAttributeName("ds-count")]
        public int? Count { get; set; }

        /// <summary>
        /// Chooses the list to render in ParentTag. Any value other than the known keywords is
        /// treated as a label name to filter posts by.
        /// </summary>
        [HtmlAttributeName("ds-parent")]
        public string? ParentName { get; set; }

        /// <summary>
        /// Chooses single-item rendering, one of post, page or profile, in SingleParentTag.
        /// </summary>
        [HtmlAttributeName("ds-single-parent")]
        public string? SingleParent { get; set; }


        /// <summary>
        /// Receives both services from dependency injection and keeps them for the life of this tag
        /// helper instance.
        /// </summary>
        public DivTagHelper(IWidgetMemoryCache widgetMemoryCache, IAccountService accountService)
        {
            WidgetMemoryCache = widgetMemoryCache;
            AccountService = accountService;
        }

        /// <summary>
        /// Replaces the div's inner markup with rendered content when exactly one of ds-parent or
        /// ds-single-parent is set. If both are set, neither branch runs and the content is not
        /// replaced here, though the tag is still forced to have an end tag. Any exception anywhere
        /// in rendering leaves the div with empty content instead of failing the page.
        /// </summary>
        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            // Compared case-insensitively so DIV and div are handled alike.
            if (context.TagName.Equals("div", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // With none of these attributes present the element is left exactly as
                    // written; ds-name, ds-description and widget alone do not trigger rendering.
                    if (Index is null && TitleLength is null && ContentLength is null &&
                    Exclude is null && Count is null && ParentName is null && SingleParent is null)
                    {
                    }
                    else
                    {
                        output.TagName = "div";
                        // The child markup is captured once as a string and reused as the template
                        // for every item rendered.
                        var childContent = await output.GetChildContentAsync();
                        var children = childContent.GetContent();

                        // The two modes are exclusive; the list mode needs ds-parent without
                        // ds-single-parent, and the single mode needs the reverse.
                        if (ParentName is not null && SingleParent is null)
                        {
                            await ParentTag(output, children);
                        }
                        else if (ParentName is null && SingleParent is not null)
                        {
                            await SingleParentTag(output, children);
                        }

                        // Ensures the div is written with a separate end tag even when it was
                        // self-closing in the view, so the generated inner HTML has a place.
                        output.TagMode = TagMode.StartTagAndEndTag;
                    }

                }
                catch
                {
                    // Clears the content so a failure shows an empty div rather than the raw
                    // template.
                    HtmlString htmlResult = new HtmlString(string.Empty);
                    output.Content.SetHtmlContent(htmlResult);
                }
            }
        }

        /// <summary>
        /// Renders each post, or only the post at Index, through DocumentTag and joins the results
        /// with line breaks. Exclusions are applied first. With no posts left, only the body list
        /// shows a short "no keywords found" paragraph; other lists render nothing. ParentName is
        /// always set here because only ParentTag calls this.
        /// </summary>
        private string LabelsTag(IEnumerable<ViewPost>? viewPosts, string children)
        {
            var splitHtml = string.Empty;
            var tagbuilder = new StringBuilder();
            // ExcludeLabelName returns null only when the input is null, so the fallback yields
            // the same null in that case.
            var labels = !string.IsNullOrEmpty(Exclude) ? ExcludeLabelName(viewPosts, Exclude) ?? viewPosts : viewPosts;
            if (labels is not null && labels.Any())
            {
                // Example: with ds-count 3 and ds-index 1 on the recent list, the first three
                // posts are taken and only the second is rendered.
                if (Index is null)
                {
                    foreach (var label in labels)
                    {
                        splitHtml = DocumentTag(label, children);
                        tagbuilder.AppendLine(splitHtml);
                    }
                }
                else
                {
                    // The lazy sequence is materialised so Index can address it; an index out of
                    // range throws into ProcessAsync's catch.
                    var labelArray = labels.ToArray();
                    splitHtml = DocumentTag(labelArray[Index.Value], children);
                    tagbuilder.AppendLine(splitHtml);
                }
            }
            else
            {
                // The fallback message is limited to the body list, so empty widget lists stay
                // silent.
                if (this.ParentName.Equals("body"))
                {
                    tagbuilder.AppendLine($"<p style=\"text-align: center; color: black;\">no keywords found </p>");
                }
            }
            return tagbuilder.ToString();
        }

        /// <summary>
        /// Builds the div's content for list mode by picking the source by ParentName, applying
        /// Count, rendering each item and writing the joined HTML into the output. A null source
        /// gives an empty result in each branch. Its work is synchronous, so it returns a completed
        /// task.
        /// </summary>
        private Task ParentTag(TagHelperOutput output, string children)
        {
            var splitHtml = string.Empty;
            var tagbuilder = new StringBuilder();
            switch (this.ParentName)
            {
                case "body":
                    {
                        // Body posts come from their own cache lookup; Count keeps the first Count
                        // items.
                        var viewPosts = WidgetMemoryCache.GetPostBody().Result is not null ? Count is null ? WidgetMemoryCache.GetPostBody().Result : WidgetMemoryCache.GetPostBody().Result!.Take(Count.Value) : null;
                        splitHtml = this.LabelsTag(viewPosts, children);
                        tagbuilder.AppendLine(splitHtml);
                        break;
                    }
                case "recent":
                    {
                        // Recent posts are the post data in the order the cache returns them,
                        // trimmed to Count from the front.
                        var viewPosts = WidgetMemoryCache.GetPostData().Result is not null ? Count is null ? WidgetMemoryCache.GetPostData().Result : WidgetMemoryCache.GetPostData().Result!.Take(Count.Value) : null;
                        splitHtml = this.LabelsTag(viewPosts, children);
                        tagbuilder.AppendLine(splitHtml);
                        break;
                    }
                case "feature":
                    {
                        // The feature list sorts posts by Name descending before Count is applied.
                        // For example, names Tech, Art and News give the order Tech, News, Art.
                        var viewPosts = WidgetMemoryCache.GetPostData().Result is not null ?
                                    Count is not null ? WidgetMemoryCache.GetPostData().Result!.OrderByDescending(x => x.Name).Take(Count.Value) : WidgetMemoryCache.GetPostData().Result!.OrderByDescending(x => x.Name) : null;
                        splitHtml = this.LabelsTag(viewPosts, children);
                        tagbuilder.AppendLine(splitHtml);
                        break;
                    }
                case "label":
                    {
                        // One post per distinct Name: grouping by Name and keeping the first post
                        // of each group turns the post list into a label list. For example, posts
                        // named A, B, A give two entries, A then B.
                        var viewPosts = WidgetMemoryCache.GetPostData().Result is not null ?
                            Count is not null ? WidgetMemoryCache.GetPostData().Result!.GroupBy(x => x.Name).Select(x => x.FirstOrDefault()).Take(Count.Value) :
                                        WidgetMemoryCache.GetPostData().Result!.GroupBy(x => x.Name).Select(x => x.FirstOrDefault()) : null;
                        splitHtml = this.LabelsTag(viewPosts, children);
                        tagbuilder.AppendLine(splitHtml);
                        break;
                    }
                case "page":
                    {
                        // Pages use the same Count and Index rules as posts but are rendered by
                        // DocumentPageTag without exclusions or the empty message.
                        var viewPages = WidgetMemoryCache.GetPageData().Result is not null ? Count is null ? WidgetMemoryCache.GetPageData().Result : WidgetMemoryCache.GetPageData().Result!.Take(Count.Value) : null;
                        if (viewPages is not null && viewPages.Any())
                        {
                            if (Index is null)
                            {
                                foreach (var page in viewPages)
                                {
                                    splitHtml = this.DocumentPageTag(page, children);
                                    tagbuilder.AppendLine(splitHtml);
                                }
                            }
                            else
                            {
                                // As with posts, an Index beyond the taken pages throws and
                                // empties the div through the catch in ProcessAsync.
                                var viewPageArray = viewPages.ToArray();
                                splitHtml = this.DocumentPageTag(viewPageArray[Index.Value], children);
                                tagbuilder.AppendLine(splitHtml);
                            }
                        }
                        break;
                    }
                case "comment":
                    {
                        // Comments keep the last Count items instead of the first. For example,
                        // five comments with ds-count 2 render the fourth and fifth.
                        var viewComments = WidgetMemoryCache.GetCommentData().Result is not null ? Count is null ? WidgetMemoryCache.GetCommentData().Result : WidgetMemoryCache.GetCommentData().Result!.TakeLast(Count.Value) : null;
                        if (viewComments is not null && viewComments.Any())
                        {
                            if (Index is null)
                            {
                                foreach (var comment in viewComments)
                                {
                                    splitHtml = this.DocumentCommentTag(comment, children);
                                    tagbuilder.AppendLine(splitHtml);
                                }
                            }
                            else
                            {
                                var viewCommentArray = viewComments.ToArray();
                                splitHtml = this.DocumentCommentTag(viewCommentArray[Index.Value], children);
                                tagbuilder.AppendLine(splitHtml);
                            }
                        }
                        break;
                    }
                case "pagination":
                    {
                        // Pagination reads the page indexes and the current label name. The label
                        // name forms the first segment of each page link.
                        var pageIndexes = WidgetMemoryCache.GetPagination().Result;
                        var LabelName = WidgetMemoryCache.GetLabelName().Result;

                        if (pageIndexes is not null && pageIndexes.Any())
                        {
                            // A single page index renders nothing, so the pager appears only when
                            // there are two or more pages.
                            if (pageIndexes.Count() > 1)
                            {
                                foreach (var pageIndex in pageIndexes)
                                {
                                    splitHtml = this.DocumentPaginationTag(children, pageIndex, LabelName);
                                    tagbuilder.AppendLine(splitHtml);
                                }
                            }
                        }

                        break;
                    }
                default:
                    {
                        // Any other ds-parent value is read as a label name. Posts whose Name
                        // matches it ignoring case are kept, then Count is applied.
                        var viewPosts = WidgetMemoryCache.GetPostData().Result is not null ? Count is null ? WidgetMemoryCache.GetPostData().Result!.Where(x => x.Name.Equals(this.ParentName, StringComparison.OrdinalIgnoreCase)) :
                                    WidgetMemoryCache.GetPostData().Result!.Where(x => x.Name.Equals(this.ParentName, StringComparison.OrdinalIgnoreCase)).Take(Count.Value) : null;
                        splitHtml = this.LabelsTag(viewPosts, children);
                        tagbuilder.AppendLine(splitHtml);
                        break;
                    }
            }

            // The joined HTML is marked as already encoded and replaces whatever the div
            // contained.
            var htmlResult = new HtmlString(tagbuilder.ToString());
            output.Content.SetHtmlContent(htmlResult);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fills one copy of the template with a post's values by targeting elements marked with
        /// ds-* attributes. Text goes into element content and links or media go into src, href or
        /// value attributes. The link shape depends on the list: the label list links to the label,
        /// while the others link to the post itself.
        /// </summary>
        private string DocumentTag(ViewPost label, string children)
        {
            var documentHtml = HtmlDocument.CreateFromHtmlContent(children);

            // Title and content are cut to TitleLength and ContentLength, or 120 and 200 when
            // those are not given.
            documentHtml.ReplaceContentByAttribute("ds-title", label.Title.StringLength(this.TitleLength is null ? 120 : this.TitleLength.Value));
            documentHtml.ReplaceContentByAttribute("ds-name", label.Name);
            documentHtml.ReplaceContentByAttribute("ds-content", label.Content.StringLength(this.ContentLength is null ? 200 : this.ContentLength.Value));
            // Without a post image, a picture of the title's first character is drawn and embedded
            // as base64 data, so the img always gets a source.
            documentHtml.SetUnknownAttribute("ds-image", "src", label.PostImage ?? ImageExtension.CreateImageText(label.Title.FirstOrDefault().ToString(), 1000, 1000, System.Drawing.FontFamily.GenericMonospace, System.Drawing.Color.Black, System.Drawing.FontStyle.Regular, new System.Drawing.PointF(0, 0), 1000).ToArray().ConvertToImageBase64());
            documentHtml.SetUnknownAttribute("ds-imagelink", "href", label.PostImage ?? ImageExtension.CreateImageText(label.Title.FirstOrDefault().ToString(), 1000, 1000, System.Drawing.FontFamily.GenericMonospace, System.Drawing.Color.Black, System.Drawing.FontStyle.Regular, new System.Drawing.PointF(0, 0), 1000).ToArray().ConvertToImageBase64());
            documentHtml.SetUnknownAttribute("ds-video", "src", label.PostVideo);
            documentHtml.SetUnknownAttribute("ds-audio", "src", label.PostAudio);

            // Only the label list links to the label page; ds-link through ds-link4 all receive
            // the same address.
            if (this.ParentName.Equals("label"))
            {
                documentHtml.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/label/{HttpUtility.UrlEncode(label.Name)}"));
                documentHtml.SetUnknownAttribute("ds-link1", "href", HttpUtility.UrlPathEncode($"/label/{HttpUtility.UrlEncode(label.Name)}"));
                documentHtml.SetUnknownAttribute("ds-link2", "href", HttpUtility.UrlPathEncode($"/label/{HttpUtility.UrlEncode(label.Name)}"));
                documentHtml.SetUnknownAttribute("ds-link3", "href", HttpUtility.UrlPathEncode($"/label/{HttpUtility.UrlEncode(label.Name)}"));
                documentHtml.SetUnknownAttribute("ds-link4", "href", HttpUtility.UrlPathEncode($"/label/{HttpUtility.UrlEncode(label.Name)}"));
            }
            else
            {
                // Post link built from the encoded label name, title link and post id. For
                // example, name "My Label", title link "hello" and id 42 give /My+Label/hello/42.
                documentHtml.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
                documentHtml.SetUnknownAttribute("ds-link1", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
                documentHtml.SetUnknownAttribute("ds-link2", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
                documentHtml.SetUnknownAttribute("ds-link3", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
                documentHtml.SetUnknownAttribute("ds-link4", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            }
            documentHtml.ReplaceContentByAttribute("ds-author", label.Author);
            documentHtml.ReplaceContentByAttribute("ds-date", label.FormattedDate);
            documentHtml.ReplaceContentByAttribute("ds-commentcount", label.Comments.ToString());
            documentHtml.ReplaceContentByAttribute("ds-firstletter", label.TitleFirstLetter);
            documentHtml.ReplaceContentByAttribute("ds-id", label.PostId);
            documentHtml.SetUnknownAttribute("ds-id", "value", label.PostId);
            // Social links keep the href already written in the template and append the post path.
            // A share base in the template therefore ends up followed by the post path.
            documentHtml.SetUnknownAttribute("ds-sociallink", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            documentHtml.SetUnknownAttribute("ds-sociallink1", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink1", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            documentHtml.SetUnknownAttribute("ds-sociallink2", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink2", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            documentHtml.SetUnknownAttribute("ds-sociallink3", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink3", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            documentHtml.SetUnknownAttribute("ds-sociallink4", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink4", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.TitleLink)}/{label.PostId}"));
            // The relative time is measured from the post date to the server's local time at
            // render time.
            documentHtml.ReplaceContentByAttribute("ds-time", HtmlStringExtension.GetCurrentTimeString(label.Date, DateTime.Now));
            // Text placeholders in quotes are replaced after the DOM edits. For example, with name
            // Tech, "#name" becomes "Tech" and "##name" becomes "#Tech". The two patterns cannot
            // overlap because each must start right after a quote.
            return documentHtml.HtmlString.Replace("\"#name\"", $"\"{label.Name}\"").Replace("\"##name\"", $"\"#{label.Name}\"");
        }

        /// <summary>
        /// Page counterpart of DocumentTag. It fills name, id, first letter and time, and builds
        /// /page/{name}/{id} links with both parts URL-encoded.
        /// </summary>
        private string DocumentPageTag(ViewPage page, string children)
        {
            var documentHtml = HtmlDocument.CreateFromHtmlContent(children);

            documentHtml.ReplaceContentByAttribute("ds-name", page.PageName);
            // Here the page id goes into the element's id attribute, whereas post and comment
            // fillers put ids into element text and value.
            documentHtml.SetUnknownAttribute("ds-id", "id", page.PageId);
            
            documentHtml.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-link1", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-link2", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-link3", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-link4", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            
            documentHtml.ReplaceContentByAttribute("ds-firstletter", page.TitleFirstLetter);
            // The template's existing href is kept and the page path is appended, as for posts.
            documentHtml.SetUnknownAttribute("ds-sociallink", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-sociallink1", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink1", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-sociallink2", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink2", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-sociallink3", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink3", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-sociallink4", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink4", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.PageName)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.ReplaceContentByAttribute("ds-time", HtmlStringExtension.GetCurrentTimeString(page.Date, DateTime.Now));
            return documentHtml.HtmlString.Replace("\"#name\"", $"\"{page.PageName}\"").Replace("\"##name\"", $"\"#{page.PageName}\"");
        }

        /// <summary>
        /// Fills a comment template. The comment has no links or placeholder rewrites, and its
        /// avatar is always generated from the first letter of the commenter's name.
        /// </summary>
        private string DocumentCommentTag(ViewComment comment, string children)
        {
            var documentHtml = HtmlDocument.CreateFromHtmlContent(children);

            documentHtml.ReplaceContentByAttribute("ds-name", comment.Name);
            documentHtml.ReplaceContentByAttribute("ds-content", comment.Content);
            documentHtml.ReplaceContentByAttribute("ds-date", comment.FormattedDate);
            // This filler looks for ds-firstLetter with a capital L, while the post and page
            // fillers use ds-firstletter.
            documentHtml.ReplaceContentByAttribute("ds-firstLetter", comment.NameFirstLetter);
            documentHtml.ReplaceContentByAttribute("ds-id", comment.CommentId);
            documentHtml.SetUnknownAttribute("ds-id", "value", comment.CommentId);
            // A 100 by 100 italic letter image, smaller than the post images, embedded as base64.
            documentHtml.SetUnknownAttribute("ds-image", "src", ImageExtension.CreateImageText(comment.NameFirstLetter, 100, 100, System.Drawing.FontFamily.GenericMonospace, System.Drawing.Color.Black, System.Drawing.FontStyle.Italic, new System.Drawing.PointF(0, 0), 100).ToArray().ConvertToImageBase64());
            documentHtml.ReplaceContentByAttribute("ds-time", HtmlStringExtension.GetCurrentTimeString(comment.Date, DateTime.Now));
            return documentHtml.HtmlString;
        }

        /// <summary>
        /// Renders one pager entry. It shows the page number and links to /{label}/page/{n}, for
        /// example /My+Label/page/2.
        /// </summary>
        private string DocumentPaginationTag(string children, int pageIndex, string labelName)
        {
            var documentHtml = HtmlDocument.CreateFromHtmlContent(children);
            documentHtml.ReplaceContentByAttribute("ds-page-index", pageIndex.ToString());
            // Both the label name and the page number are URL-encoded before being joined into the
            // path.
            documentHtml.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(labelName)}/page/{HttpUtility.UrlEncode(pageIndex.ToString())}"));
            return documentHtml.HtmlString;
        }

        /// <summary>
        /// Fills a template with the full current post, using its complete title and content rather
        /// than truncated ones. The link segment uses the title cut to 50 characters instead of a
        /// title link field. The comment count comes from the cache rather than the post.
        /// </summary>
        private string SinglePost(string children, Label label)
        {
            // Read before the template is parsed; the count is written into ds-comment-count
            // below.
            var count = WidgetMemoryCache.GetCommentCount().Result;
            var documentHtml = HtmlDocument.CreateFromHtmlContent(children);
            // The post content is parsed separately, and the first URL found in it becomes the
            // main image. When none is found, a generated letter image is used instead.
            var image = HtmlDocument.CreateFromHtmlContent(label.Post.Content, false).GetAllUrls()?.FirstOrDefault();
            documentHtml.ReplaceContentByAttribute("ds-title", label.Post.Title);
            documentHtml.ReplaceContentByAttribute("ds-name", label.Name);
            documentHtml.ReplaceContentByAttribute("ds-content", label.Post.Content);
            documentHtml.SetUnknownAttribute("ds-image", "src", image ?? ImageExtension.CreateImageText(label.Post.Title.FirstOrDefault().ToString(), 1000, 1000, System.Drawing.FontFamily.GenericMonospace, System.Drawing.Color.Black, System.Drawing.FontStyle.Regular, new System.Drawing.PointF(0, 0), 1200).ToArray().ConvertToImageBase64());
            documentHtml.SetUnknownAttribute("ds-imagelink", "href", image ?? ImageExtension.CreateImageText(label.Post.Title.FirstOrDefault().ToString(), 1000, 1000, System.Drawing.FontFamily.GenericMonospace, System.Drawing.Color.Black, System.Drawing.FontStyle.Regular, new System.Drawing.PointF(0, 0), 1200).ToArray().ConvertToImageBase64());

            // Example: label Tech, a 70-character title and post id 7 give /Tech/{first 50
            // characters of the title, encoded}/7.
            documentHtml.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            documentHtml.SetUnknownAttribute("ds-link1", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            documentHtml.SetUnknownAttribute("ds-link2", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            documentHtml.SetUnknownAttribute("ds-link3", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            documentHtml.SetUnknownAttribute("ds-link4", "href", HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));

            documentHtml.ReplaceContentByAttribute("ds-author", label.Post.Author);
            documentHtml.ReplaceContentByAttribute("ds-date", label.Post.PostedDate.ToLongDateString());
            documentHtml.ReplaceContentByAttribute("ds-firstletter", label.Post.Title?.FirstOrDefault().ToString());
            documentHtml.ReplaceContentByAttribute("ds-id", label.Post.PostId);
            documentHtml.SetUnknownAttribute("ds-id", "value", label.Post.PostId);
            // Uses the ds-comment-count attribute, unlike ds-commentcount in the list filler.
            documentHtml.ReplaceContentByAttribute("ds-comment-count", count.ToString());
            documentHtml.SetUnknownAttribute("ds-sociallink", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            documentHtml.SetUnknownAttribute("ds-sociallink1", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink1", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            documentHtml.SetUnknownAttribute("ds-sociallink2", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink2", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            documentHtml.SetUnknownAttribute("ds-sociallink3", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink3", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            documentHtml.SetUnknownAttribute("ds-sociallink4", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink4", "href") + HttpUtility.UrlPathEncode($"/{HttpUtility.UrlEncode(label.Name)}/{HttpUtility.UrlEncode(label.Post.Title.StringLength(50))}/{label.Post.PostId}"));
            documentHtml.ReplaceContentByAttribute("ds-time", HtmlStringExtension.GetCurrentTimeString(label.Post.PostedDate, DateTime.Now));
            return documentHtml.HtmlString.Replace("\"#name\"", $"\"{label.Name}\"").Replace("\"##name\"", $"\"#{label.Name}\"");
        }

        /// <summary>
        /// Fills a template with the current page. The image is either the first URL in the page
        /// content or a generated 1200 by 1200 letter image. Links follow the /page/{title}/{id}
        /// form used in page lists.
        /// </summary>
        private string SinglePage(string children, Page page)
        {
            var documentHtml = HtmlDocument.CreateFromHtmlContent(children);
            // The second argument passed to CreateFromHtmlContent differs from the template parse,
            // and the result only feeds the image lookup.
            var image = HtmlDocument.CreateFromHtmlContent(page.Content, false).GetAllUrls()?.FirstOrDefault();
            documentHtml.ReplaceContentByAttribute("ds-name", page.Title);
            // The null-conditional on Title lets the letter image be built even when a page has no
            // title.
            documentHtml.SetUnknownAttribute("ds-image", "src", image ?? ImageExtension.CreateImageText(page.Title?.FirstOrDefault().ToString(), 1200, 1200, System.Drawing.FontFamily.GenericMonospace, System.Drawing.Color.Black, System.Drawing.FontStyle.Regular, new System.Drawing.PointF(0, 0), 1200).ToArray().ConvertToImageBase64());
            documentHtml.SetUnknownAttribute("ds-imagelink", "href", image ?? ImageExtension.CreateImageText(page.Title?.FirstOrDefault().ToString(), 1200, 1200, System.Drawing.FontFamily.GenericMonospace, System.Drawing.Color.Black, System.Drawing.FontStyle.Regular, new System.Drawing.PointF(0, 0), 1200).ToArray().ConvertToImageBase64());
            documentHtml.SetUnknownAttribute("ds-link", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-link1", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-link2", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-link3", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-link4", "href", HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            
            documentHtml.ReplaceContentByAttribute("ds-id", page.PageId);
            documentHtml.SetUnknownAttribute("ds-id", "value", page.PageId);
            documentHtml.ReplaceContentByAttribute("ds-date", page.PageDate.ToLongDateString());
            documentHtml.ReplaceContentByAttribute("ds-content", page.Content);
            documentHtml.ReplaceContentByAttribute("ds-firstletter", page.Title?.FirstOrDefault().ToString());
            documentHtml.SetUnknownAttribute("ds-sociallink", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-sociallink1", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink1", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-sociallink2", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink2", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-sociallink3", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink3", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.SetUnknownAttribute("ds-sociallink4", "href", documentHtml.GetUnknownAttributeValue("ds-sociallink4", "href") + HttpUtility.UrlPathEncode($"/page/{HttpUtility.UrlEncode(page.Title)}/{HttpUtility.UrlEncode(page.PageId)}"));
            documentHtml.ReplaceContentByAttribute("ds-time", HtmlStringExtension.GetCurrentTimeString(page.PageDate, DateTime.Now));
            return documentHtml.HtmlString.Replace("\"#name\"", $"\"{page.Title}\"").Replace("\"##name\"", $"\"#{page.Title}\"");
        }

        /// <summary>
        /// Fills a profile template with the user's names, contact details, role, join date and
        /// picture. The picture is embedded as base64 data.
        /// </summary>
        private string ProfileDocumentTag(string children, UserIdentity userIdentity)
        {
            var documentHtml = HtmlDocument.CreateFromHtmlContent(children);
            documentHtml.ReplaceContentByAttribute("ds-username", userIdentity.UserName);
            documentHtml.ReplaceContentByAttribute("ds-email", userIdentity.Email);
            documentHtml.ReplaceContentByAttribute("ds-firstname", userIdentity.FirstName);
            // The stored user image is converted to a base64 data value for the img src.
            documentHtml.SetUnknownAttribute("ds-userimage", "src", userIdentity.UserImage.ConvertToImageBase64());
            documentHtml.ReplaceContentByAttribute("ds-lastname", userIdentity.LastName);
            documentHtml.ReplaceContentByAttribute("ds-phonenumber", userIdentity.PhoneNumber);
            documentHtml.ReplaceContentByAttribute("ds-date", userIdentity.FormatedDate);
            documentHtml.ReplaceContentByAttribute("ds-firstletter", userIdentity.FirstLetter);
            documentHtml.ReplaceContentByAttribute("ds-names", userIdentity.Names);
            documentHtml.ReplaceContentByAttribute("ds-role", userIdentity.Role);
            return documentHtml.HtmlString;
        }

        /// <summary>
        /// Builds the div's content for single-item mode from the item the cache currently holds.
        /// When that item is missing, or the mode is unknown, the content becomes an empty string.
        /// The work is synchronous and returns a completed task.
        /// </summary>
        private Task SingleParentTag(TagHelperOutput output, string children)
        {
            var splitHtml = string.Empty;
            switch (this.SingleParent)
            {
                case "post":
                    {
                        // The current post comes from the cache as a label that carries the post,
                        // so the label name is available for links.
                        var label = WidgetMemoryCache.GetLabel().Result;
                        if (label is not null)
                        {
                            splitHtml = this.SinglePost(children, label);
                        }
                        break;
                    }
                case "page":
                    {
                        var page = WidgetMemoryCache.GetPage().Result;
                        if (page is not null)
                        {
                            splitHtml = this.SinglePage(children, page);
                        }
                        break;
                    }
                case "profile":
                    {
                        // A profile is rendered only when the cache holds a non-empty user name;
                        // otherwise the div is emptied.
                        var userName = WidgetMemoryCache.GetUserName().Result;
                        if (!string.IsNullOrEmpty(userName))
                        {
                            // The user is loaded synchronously by name and passed straight to the
                            // profile filler.
                            var userIdentity = AccountService.GetUserByName(userName).Result;
                            splitHtml = this.ProfileDocumentTag(children, userIdentity);
                        }
                        break;
                    }

                default:
                    break;
            }
            // In every branch, including unknown modes, the div's content is replaced, with an
            // empty string when nothing was rendered.
            var htmlResult = new HtmlString(splitHtml);
            output.Content.SetHtmlContent(htmlResult);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Drops posts whose Name appears in the comma-separated exclusion list, comparing in lower
        /// case. It returns null only when the input is null.
        /// </summary>
        private IEnumerable<ViewPost>? ExcludeLabelName(IEnumerable<ViewPost>? Labels, string LabelName)
        {
            // Example: "News, tech,," becomes ["news", "tech"] after trimming and dropping empty
            // entries, so posts named News or TECH are removed.
            string[] LabelNames = LabelName.ToLower().Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return Labels?.Where(x => !LabelNames.Contains(x.Name.ToLower()));
        }
    }
}
