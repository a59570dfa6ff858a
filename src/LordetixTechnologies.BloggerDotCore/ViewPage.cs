/*
 * A page list entry with a precomputed title initial and its raw date.
 */
using System;

namespace LordetixTechnologies.BloggerDotCore
{
    public class ViewPage
    {
        public string PageName { get; set; }
        public string PageId { get; set; }
        public string TitleFirstLetter { get; set; }
        public DateTime Date { get; set; }
    }
}
