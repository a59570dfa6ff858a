/*
 * A comment ready for display. FormattedDate and NameFirstLetter are precomputed text, and Date
 * keeps the raw timestamp beside them.
 */
using System;

namespace LordetixTechnologies.BloggerDotCore
{
    public class ViewComment
    {
        public string Name { get; set; }
        public string Content { get; set; }
        public string FormattedDate { get; set; }
        public string NameFirstLetter { get; set; }
        public string CommentId { get; set; }
        public DateTime Date { get; set; }
    }
}
