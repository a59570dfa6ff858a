/*
 * One page with its full content and date, as cached by AddPage.
 */
using System;

namespace LordetixTechnologies.BloggerDotCore
{
    public class Page
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string PageId { get; set; }
        public DateTime PageDate { get; set; }
    }
}
