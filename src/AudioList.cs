/*
 * Expands an audiolist element into one copy of its inner HTML template per matching audio file,
 * or a single copy when ds-index is given. The AudioFiles property filters the admin file list by
 * type, artist, album and count. ProcessAsync renders each file into a template parsed from the
 * child content. DocumentTag fills elements found by fixed ids ("title", "name", "src", "link",
 * "artist" and so on) with the file's data. File URLs are built from the "BlogAddress"
 * configuration value.
 */
using Admin;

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

namespace HtmlTagHelper
{
    [HtmlTargetElement("audiolist", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class AudioList : TagHelper
    {
        /// <summary>
        /// Source of the file list. It is queried synchronously through .Result each time
        /// AudioFiles is read.
        /// </summary>
        private readonly IAdmin AdminTask;
        private readonly IConfiguration Configuration;

        [HtmlAttributeName("ds-artist")]
        public string Artist { get; set; }

        [HtmlAttributeName("ds-album")]
        public string Album { get; set; }

        [HtmlAttributeName("ds-count")]
        public int? Count { get; set; }

        [HtmlAttributeName("ds-widget")]
        public string Widget { get; set; }

        [HtmlAttributeName("ds-index")]
        public int? Index { get; set; }

        [HtmlAttributeName("ds-name")]
        public string Name { get; set; }

        [HtmlAttributeName("ds-description")]
        public string Description { get; set; }

        public AudioList(IAdmin adminTask, IConfiguration configuration)
        {
            AdminTask = adminTask;
            Configuration = configuration;
        }
        /// <summary>
        /// Each read calls GetFiles again, and ProcessAsync reads this property more than once per
        /// render. Artist counts as unset when null or whitespace, but Album only when null or
        /// empty, so an all-space album is treated as a filter value. The eight branches cover
        /// every set/unset combination of Artist, Album and Count.
        /// </summary>
        public IEnumerable<FileModel> AudioFiles
        {
            get
            {
                IEnumerable<FileModel> fileModels = new List<FileModel>();
                if (!string.IsNullOrWhiteSpace(Artist) && !string.IsNullOrEmpty(Album) && Count.HasValue)
                {
                    // Example: Artist "X", Album "Y", Count 3 keeps audio files whose metadata
                    // matches both names, ignoring case, and takes the first 3. A file with no
                    // Meta never matches an artist or album filter.
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Audio", StringComparison.OrdinalIgnoreCase) && string.Equals(x.Meta?.Artist, Artist, StringComparison.OrdinalIgnoreCase) && string.Equals(x.Meta?.Album, Album, StringComparison.OrdinalIgnoreCase)).Take(Count.Value);
                }
                else if (!string.IsNullOrWhiteSpace(Artist) && !string.IsNullOrEmpty(Album) && !Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Audio", StringComparison.OrdinalIgnoreCase) && string.Equals(x.Meta?.Artist, Artist, StringComparison.OrdinalIgnoreCase) && string.Equals(x.Meta?.Album, Album, StringComparison.OrdinalIgnoreCase));
                }
                else if (string.IsNullOrWhiteSpace(Artist) && !string.IsNullOrEmpty(Album) && Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Audio", StringComparison.OrdinalIgnoreCase) && string.Equals(x.Meta?.Album, Album, StringComparison.OrdinalIgnoreCase)).Take(Count.Value);
                }
                else if (!string.IsNullOrWhiteSpace(Artist) && string.IsNullOrEmpty(Album) && Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Audio", StringComparison.OrdinalIgnoreCase) && string.Equals(x.Meta?.Artist, Artist, StringComparison.OrdinalIgnoreCase)).Take(Count.Value);
                }
                else if (string.IsNullOrWhiteSpace(Artist) && string.IsNullOrEmpty(Album) && Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Audio", StringComparison.OrdinalIgnoreCase)).Take(Count.Value);
                }
                else if (!string.IsNullOrWhiteSpace(Artist) && string.IsNullOrEmpty(Album) && !Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Audio", StringComparison.OrdinalIgnoreCase) && string.Equals(x.Meta?.Artist, Artist, StringComparison.OrdinalIgnoreCase));
                }
                else if (string.IsNullOrWhiteSpace(Artist) && !string.IsNullOrEmpty(Album) && !Count.HasValue)
                {
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Audio", StringComparison.OrdinalIgnoreCase) && string.Equals(x.Meta?.Album, Album, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    // Reached only when Artist, Album and Count are all unset, so every audio file
                    // is returned.
                    fileModels = AdminTask.GetFiles().Result.Where(x => x.Type.Equals("Audio", StringComparison.OrdinalIgnoreCase));
                }
                return fileModels;
            }
        }
        public async override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {

            if (context.TagName.Equals("audiolist", StringComparison.OrdinalIgnoreCase))
            {
                // An empty tag name drops the audiolist wrapper, so only the generated content
                // reaches the page.
                output.TagName = string.Empty;
                var htmlBuilder = new StringBuilder();
                var childContent = await output.GetChildContentAsync();
                string children = childContent.GetContent();
                LordetixTechnologies.Extension.HtmlDocument Document = LordetixTechnologies.Extension.HtmlDocument.CreateFromHtmlContent(children, true);
                string result = string.Empty;
                try
                {
                    // With no matching files the builder stays empty and the element renders
                    // nothing.
                    if (AudioFiles.Any())
                    {
                        if (Index == null)
                        {
                            foreach (FileModel fileModel in AudioFiles)
                            {
                                // The template is parsed again for each file so one file's
                                // replacements don't carry into the next copy.
                                result = DocumentTag(LordetixTechnologies.Extension.HtmlDocument.CreateFromHtmlContent(children, true), fileModel);
                                htmlBuilder.AppendLine(result);
                            }
                        }
                        else
                        {
                            var files = AudioFiles.ToArray();
                            // Index is zero-based over the filtered list. An out-of-range value
                            // throws here and is swallowed by the catch below, leaving empty
                            // output.
                            result = DocumentTag(Document, files[Index.Value]);
                            htmlBuilder.AppendLine(result);
                        }
                    }
                }
                catch
                {
                    htmlBuilder.AppendLine("");
                }
                IHtmlContent htmlResult = new HtmlString(htmlBuilder.ToString());
                output.Content.SetHtmlContent(htmlResult);

                // Removes the ds-* attributes so they are not written into the response.
                output.Attributes.Clear();
            }
        }
        /// <summary>
        /// Edits the given parsed template in place and returns its HTML. Elements whose ids are
        /// absent from the template are passed to the HtmlDocument helpers as-is.
        /// </summary>
        private string DocumentTag(LordetixTechnologies.Extension.HtmlDocument Document, FileModel fileModel)
        {
            Document.ReplaceContentById("title", fileModel.Name);
            Document.ReplaceContentById("name", fileModel.FileName);
            // The file URL is the configured "BlogAddress" value joined directly to the file name,
            // with no separator added here.
            Document.SetAttribute("src", "src", Configuration["BlogAddress"].ToString() + fileModel.FileName);
            // The MIME type comes from the extension with its dots removed: ".mp3" gives
            // "audio/mp3".
            Document.SetAttribute("src", "type", $"audio/{fileModel.Extension.Replace(".", "")}");
            Document.SetAttribute("link", "href", Configuration["BlogAddress"].ToString() + fileModel.FileName);
            // Without metadata the artist, album and release-date elements keep whatever the
            // template already contains.
            if (fileModel.Meta is not null)
            {
                Document.ReplaceContentById("artist", fileModel.Meta.Artist);
                Document.ReplaceContentById("album", fileModel.Meta.Album);
                Document.ReplaceContentById("releasedate", fileModel.Meta.ReleaseDate.ToLongDateString());
            }
            Document.ReplaceContentById("date", fileModel.FormattedDate);
            Document.ReplaceContentById("size", fileModel.Size);
            Document.ReplaceContentById("firstletter", fileModel.FileFirstLetterName);
            // Shows the file's timestamp relative to the current local time.
            Document.ReplaceContentById("time", HtmlStringExtension.GetCurrentTimeString(fileModel.DateTime, DateTime.Now));
            return Document.HtmlString;
        }
    }
}
