/*
 * Razor tag helper for videolist elements that selects video files from the admin file list,
 * optionally narrowed by artist and album and capped by a count. It renders the element's child
 * markup as a template once per selected file, or only for the file at a given index. Each
 * rendering fills elements by id and sets attributes from the file's data and metadata. The pieces
 * are joined into the output, and the wrapper tag and its attributes are dropped.
 */
using Admin;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;


namespace HtmlTagHelper
{
    [HtmlTargetElement("videolist", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class VideoList : TagHelper
    {
        private readonly IAdmin AdminTask;
        private readonly LordetixTechnologies.BloggerDotCore.IConfiguration Configuration;
        /// <summary>
        /// Both services come in through the constructor; AdminTask supplies the file list and
        /// Configuration supplies the BlogAddress prefix for file URLs.
        /// </summary>
        public VideoList(IAdmin adminTask, LordetixTechnologies.BloggerDotCore.IConfiguration configuration)
        {
            this.AdminTask = adminTask;
            this.Configuration = configuration;
        }
        [HtmlAttributeName("ds-artist")]
        public string Artist { get; set; }
        [HtmlAttributeName("ds-album")]
        public string Album { get; set; }
        [HtmlAttributeName("ds-count")]
        public int? Count { get; set; }
        [HtmlAttributeName("widget")]
        public string Widget { get; set; }
        [HtmlAttributeName("ds-index")]
        public int? Index { get; set; }
        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }
        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }
        /// <summary>
        /// Recomputed on every read: each access blocks on AdminTask.GetFiles() and builds a fresh
        /// lazy query, so each separate read in ProcessAsync fetches the list again. The eight
        /// branches cover each combination of artist, album and count being given. Type must equal
        /// "Video" ignoring case, and files without Meta never pass an artist or album filter
        /// because the null-conditional yields null.
        /// </summary>
        public IEnumerable<LordetixTechnologies.BloggerDotCore.FileModel> VideoFiles
        {
            get
            {
                IEnumerable<LordetixTechnologies.BloggerDotCore.FileModel> fileModels = new List<LordetixTechnologies.BloggerDotCore.FileModel>();
                // Artist counts as missing when null, empty or whitespace, but Album only when
                // null or empty, so a whitespace-only Album still filters. Example: Artist "X", no
                // Album and Count 3 reach the fourth branch and return at most three of X's
                // videos.
                if (!string.IsNullOrWhiteSpace(Artist) && !string.IsNullOrEmpty(Album) && Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Video", System.StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.Meta?.Artist, Artist, System.StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.Meta?.Album, Album, System.StringComparison.OrdinalIgnoreCase)).Take(Count.Value);
                }
                else if (!string.IsNullOrWhiteSpace(Artist) && !string.IsNullOrEmpty(Album) && !Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Video", System.StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.Meta?.Artist, Artist, System.StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.Meta?.Album, Album, System.StringComparison.OrdinalIgnoreCase));
                }
                else if (string.IsNullOrWhiteSpace(Artist) && !string.IsNullOrEmpty(Album) && Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Video", System.StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.Meta?.Album, Album, System.StringComparison.OrdinalIgnoreCase)).Take(Count.Value);
                }

                else if (!string.IsNullOrWhiteSpace(Artist) && string.IsNullOrEmpty(Album) && Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Video", System.StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.Meta?.Artist, Artist, System.StringComparison.OrdinalIgnoreCase)).Take(Count.Value);
                }
                else if (string.IsNullOrWhiteSpace(Artist) && string.IsNullOrEmpty(Album) && Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Video", System.StringComparison.OrdinalIgnoreCase)).Take(Count.Value);
                }
                else if (!string.IsNullOrWhiteSpace(Artist) && string.IsNullOrEmpty(Album) && !Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Video", System.StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.Meta?.Artist, Artist, System.StringComparison.OrdinalIgnoreCase));
                }
                else if (string.IsNullOrWhiteSpace(Artist) && !string.IsNullOrEmpty(Album) && !Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Video", System.StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.Meta?.Album, Album, System.StringComparison.OrdinalIgnoreCase));
                }
                else
                {

                    // Reached when artist is blank, album is empty and no count is set: every
                    // video file is returned.
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Video", System.StringComparison.OrdinalIgnoreCase));
                }
                return fileModels;
            }
        }
        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.TagName.Equals("videolist", System.StringComparison.OrdinalIgnoreCase))
            {
                // An empty tag name suppresses the videolist start and end tags, so only the
                // generated markup is written.
                output.TagName = string.Empty;

                System.Text.StringBuilder htmlBuilder = new System.Text.StringBuilder();
                // Passing true lets repeated calls reuse the cached child content; the template is
                // rendered once and then parsed again from its text as needed.
                TagHelperContent childContent = await output.GetChildContentAsync(true);
                LordetixTechnologies.Extension.HtmlDocument Document =
                    LordetixTechnologies.Extension.HtmlDocument.CreateFromHtmlContent(childContent.GetContent(), true);
                string result = string.Empty;
                try
                {
                    if (VideoFiles.Any())
                    {
                        if (!Index.HasValue)
                        {
                            foreach (LordetixTechnologies.BloggerDotCore.FileModel fileModel in VideoFiles)
                            {
                                // A fresh document is parsed for each file, so values written for
                                // one file do not remain in the template for the next.
                                result = DocumentTag(LordetixTechnologies.Extension.HtmlDocument.CreateFromHtmlContent(childContent.GetContent(), true), fileModel);
                                htmlBuilder.AppendLine(result);
                            }
                        }
                        else if (Index.HasValue)
                        {
                            // Index is zero-based into the filtered list; with three matches and
                            // ds-index 3, the array access throws and the catch below leaves the
                            // output empty.
                            var files = VideoFiles.ToArray();
                            result = DocumentTag(Document, files[Index.Value]);
                            htmlBuilder.AppendLine(result);
                        }
                    }
                }
                catch
                {
                    // Any exception in the block lands here and adds only a blank line; markup
                    // already appended for earlier files stays in the output.
                    htmlBuilder.AppendLine(string.Empty);
                }
                Microsoft.AspNetCore.Html.IHtmlContent htmlResult = new Microsoft.AspNetCore.Html.HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);
                // Clearing attributes keeps the ds-* and widget attributes from being written.
                output.Attributes.Clear();
            }
        }
        /// <summary>
        /// Writes one file's values into the given template document in place and returns the
        /// resulting HTML, so each call needs a document not used for another file.
        /// </summary>
        private string DocumentTag(LordetixTechnologies.Extension.HtmlDocument Document, LordetixTechnologies.BloggerDotCore.FileModel fileModel)
        {

            Document.ReplaceContentById("title", fileModel.Name);
            Document.ReplaceContentById("name", fileModel.FileName);
            // The URL is BlogAddress joined directly to the file name with no separator added, so
            // BlogAddress must carry any trailing slash needed.
            Document.SetAttribute("src", "src", Configuration["BlogAddress"].ToString() + fileModel.FileName);
            // The MIME type comes from the extension with dots removed, so ".mp4" gives
            // "video/mp4".
            Document.SetAttribute("src", "type", "video/" + fileModel.Extension.Replace(".", ""));
            Document.SetAttribute("link", "href", Configuration["BlogAddress"].ToString() + fileModel.FileName);
            // Artist, album, poster and release date are filled only when metadata exists;
            // otherwise those elements keep their template text.
            if (fileModel.Meta != null)
            {
                Document.ReplaceContentById("artist", fileModel.Meta.Artist);
                Document.ReplaceContentById("album", fileModel.Meta.Album);
                Document.SetAttribute("video", "poster", fileModel.Meta.Poster);
                Document.ReplaceContentById("releasedate", fileModel.Meta.ReleaseDate.ToLongDateString());
            }
            Document.ReplaceContentById("date", fileModel.FormattedDate);
            Document.ReplaceContentById("size", fileModel.Size);
            Document.ReplaceContentById("firstletter", fileModel.FileFirstLetterName);
            // Passes the file's timestamp and the current local time, so the text depends on when
            // the page is rendered.
            Document.ReplaceContentById("time", LordetixTechnologies.Extension.HtmlStringExtension.GetCurrentTimeString(fileModel.DateTime, System.DateTime.Now));
            return Document.HtmlString;
        }
    }
}
