/*
 * Tests the audio and video list helpers, which repeat the media template once per file of their
 * own type from AdminFiles. Each copy fills in the title, artist, source, type and link, plus the
 * poster for video. Files holds three audio files and one video, and Titles reads the title texts
 * in output order, so each assertion compares a pipe-joined list. Artist and Album filter without
 * regard to case, files with no Meta are skipped, and Count and Index narrow what remains.
 */
using LordetixTechnologies.BloggerDotCore;
using Stubs;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    public class MediaTests
    {
        private const string Template = "<b id=\"title\"></b><span id=\"artist\"></span><video id=\"video\"><source id=\"src\"></video><a id=\"link\"></a>";

        /// <summary>
        /// FileName and Extension follow the type: "Audio" gets .mp3 and any other type .mp4.
        /// Meta.Poster is "/" + name + ".jpg", which the video list is expected to place in the
        /// poster attribute.
        /// </summary>
        private static FileModel File(string type, string name, string artist, string album) => new FileModel
        {
            Type = type, Name = name, FileName = "media/" + name + (type == "Audio" ? ".mp3" : ".mp4"), Extension = type == "Audio" ? ".mp3" : ".mp4",
            FormattedDate = "Dec 1", Size = "3 MB", FileFirstLetterName = name.Substring(0, 1), DateTime = DateTime.Now,
            Meta = new Meta { Artist = artist, Album = album, ReleaseDate = new DateTime(2026, 12, 1), Poster = "/" + name + ".jpg" }
        };

        private static readonly AdminFiles Files = new AdminFiles(new[]
        {
            File("Audio", "loons", "Ann", "Lake"),
            File("Audio", "wind", "Bob", "Lake"),
            File("Audio", "rain", "Ann", "Storm"),
            File("Video", "ice", "Ann", "Lake")
        });

        private static string Titles(string html) =>
            string.Join("|", Regex.Matches(html, "<b id=\"title\">(.*?)</b>").Select(match => match.Groups[1].Value));

        [Fact]
        public async Task AudioAndVideoListsShowTheSiteFiles()
        {
            // Blog.Configuration supplies the site URL; joined to FileName it forms both src and
            // the link href, and the type attribute is expected to be audio/mp3 for these files.
            var html = await Razor.Render(new AudioList(Files, Blog.Configuration), "audiolist", Template);

            Assert.Equal("loons|wind|rain", Titles(html));
            Assert.Contains("<b id=\"title\">loons</b><span id=\"artist\">Ann</span><video id=\"video\"><source id=\"src\" src=\"http://blog.test/media/loons.mp3\" type=\"audio/mp3\"></video>" +
                "<a id=\"link\" href=\"http://blog.test/media/loons.mp3\"></a>", html);

            html = await Razor.Render(new VideoList(Files, Blog.Configuration), "videolist", Template);

            Assert.Equal("<b id=\"title\">ice</b><span id=\"artist\">Ann</span><video id=\"video\" poster=\"/ice.jpg\"><source id=\"src\" src=\"http://blog.test/media/ice.mp4\" type=\"video/mp4\"></video>" +
                "<a id=\"link\" href=\"http://blog.test/media/ice.mp4\"></a>" + Environment.NewLine, html);
            // No video file has the artist "bob", so the list must render an empty string, not an
            // empty element.
            Assert.Equal(string.Empty, await Razor.Render(new VideoList(Files, Blog.Configuration) { Artist = "bob" }, "videolist", Template));
        }

        [Fact]
        public async Task FilterSkipsFilesWithoutMetadata()
        {
            // Two files are placed ahead of the shared four; GetFiles().Result waits on the task
            // synchronously before the arrays are joined.
            var files = new[] { File("Audio", "hum", null, null), File("Video", "fog", null, null) }.Concat(Files.GetFiles().Result).ToArray();
            // Meta is set to null itself, not just its fields, so filtering by artist or album
            // must pass over such files without failing.
            files[0].Meta = files[1].Meta = null;

            Assert.Equal("loons|rain", Titles(await Razor.Render(new AudioList(new AdminFiles(files), Blog.Configuration) { Artist = "ann" }, "audiolist", Template)));
            Assert.Equal("ice", Titles(await Razor.Render(new VideoList(new AdminFiles(files), Blog.Configuration) { Album = "lake" }, "videolist", Template)));
        }

        /// <summary>
        /// Filters combine, and Count then keeps the first n matches. For example, artist "ann"
        /// matches loons and rain, and count 1 leaves loons. Index 1 with no filter keeps only the
        /// second audio file, wind.
        /// </summary>
        [Theory]
        [InlineData("ann", null, null, null, "loons|rain")]
        [InlineData(null, "lake", null, null, "loons|wind")]
        [InlineData("ann", "storm", null, null, "rain")]
        [InlineData(null, null, 2, null, "loons|wind")]
        [InlineData("ann", null, 1, null, "loons")]
        [InlineData(null, "lake", 1, null, "loons")]
        [InlineData("ann", "lake", 1, null, "loons")]
        [InlineData(null, null, null, 1, "wind")]
        public async Task ArtistAlbumCountAndIndexPickTheFiles(string artist, string album, int? count, int? index, string titles)
        {
            var audio = new AudioList(Files, Blog.Configuration) { Artist = artist, Album = album, Count = count, Index = index };

            Assert.Equal(titles, Titles(await Razor.Render(audio, "audiolist", Template)));
        }
    }
}
