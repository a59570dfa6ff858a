/*
 * A post with its raw content, author and posting time, as held by a Label.
 */
using System;

namespace LordetixTechnologies.BloggerDotCore
{
    public class Post
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string PostId { get; set; }
        public string Author { get; set; }
        public DateTime PostedDate { get; set; }
    }
}
