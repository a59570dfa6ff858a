/*
 * Describes one uploaded file as the admin service lists it. FormattedDate, Size and
 * FileFirstLetterName arrive as ready-made display text, and Meta carries the file's media tags.
 */
using System;

namespace LordetixTechnologies.BloggerDotCore
{
    public class FileModel
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        public string FormattedDate { get; set; }
        public string Size { get; set; }
        public string FileFirstLetterName { get; set; }
        public DateTime DateTime { get; set; }
        public Meta Meta { get; set; }
    }
}
