using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Example
{
    /// <summary>
    /// The page's data as the data file holds it: what the site would read from its database.
    /// </summary>
    public class BlogData
    {
        public string Title { get; set; }
        public string UserName { get; set; }
        public string Keywords { get; set; }
        public string Description { get; set; }
        public string LabelName { get; set; }
        public string PostId { get; set; }
        public int CommentCount { get; set; }
        public IEnumerable<int> Pagination { get; set; }
        public IEnumerable<ViewPost> Posts { get; set; }
        public IEnumerable<ViewPost> Body { get; set; }
        public Label Label { get; set; }
        public Page Page { get; set; }
        public IEnumerable<ViewPage> Pages { get; set; }
        public IEnumerable<ViewComment> Comments { get; set; }
        public Layout Layout { get; set; }
        public IEnumerable<Widget> Widgets { get; set; }
        public IEnumerable<UserIdentity> Users { get; set; }
        public IEnumerable<FileModel> Files { get; set; }

        /// <summary>
        /// JsonSerializerDefaults.Web matches property names case-insensitively, so a key such as
        /// "userName" fills UserName. A property missing from the file keeps its default, null or
        /// 0.
        /// </summary>
        public static BlogData Load(string path) =>
            JsonSerializer.Deserialize<BlogData>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));
    }
}
