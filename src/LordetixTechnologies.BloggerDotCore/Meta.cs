/*
 * Media tags attached to a file through FileModel.Meta, including a poster.
 */
using System;

namespace LordetixTechnologies.BloggerDotCore
{
    public class Meta
    {
        public string Artist { get; set; }
        public string Album { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string Poster { get; set; }
    }
}
