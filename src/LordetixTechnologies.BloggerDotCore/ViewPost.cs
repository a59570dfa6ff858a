/*
 * A post ready for listing. In the test data, Name carries the post's label and TitleLink a slug
 * of the title. Display strings are precomputed, and Date keeps the raw time.
 */
using System;

namespace LordetixTechnologies.BloggerDotCore
{
    public class ViewPost
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string PostImage { get; set; }
        public string PostVideo { get; set; }
        public string PostAudio { get; set; }
        public string TitleLink { get; set; }
        public string PostId { get; set; }
        public string Author { get; set; }
        public string FormattedDate { get; set; }
        /// <summary>
        /// A count of comments, not the comments themselves.
        /// </summary>
        public int Comments { get; set; }
        public string TitleFirstLetter { get; set; }
        public DateTime Date { get; set; }
    }
}
