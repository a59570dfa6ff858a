using System.Collections.Generic;

namespace LordetixTechnologies.BloggerDotCore
{
    /// <summary>
    /// Groups widgets by page region, with one widget sequence for each of the four sides, and
    /// AddLayout caches the whole group.
    /// </summary>
    public class Layout
    {
        public IEnumerable<Widget> TopWidget { get; set; }
        public IEnumerable<Widget> RightWidget { get; set; }
        public IEnumerable<Widget> BottomWidget { get; set; }
        public IEnumerable<Widget> LeftWidget { get; set; }
    }
}
