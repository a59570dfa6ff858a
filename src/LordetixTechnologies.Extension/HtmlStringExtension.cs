using System;
using HtmlAgilityPack;

namespace LordetixTechnologies.Extension
{
    public static class HtmlStringExtension
    {
        /// <summary>
        /// How long before now the time was, e.g. "just now", "1 minute ago" or "3 days ago".
        /// </summary>
        public static string GetCurrentTimeString(this DateTime then, DateTime now)
        {
            var span = now - then;
            if (span.TotalMinutes < 1)
            {
                return "just now";
            }
            if (span.TotalHours < 1)
            {
                return Ago((int)span.TotalMinutes, "minute");
            }
            if (span.TotalDays < 1)
            {
                return Ago((int)span.TotalHours, "hour");
            }
            if (span.TotalDays < 30)
            {
                return Ago((int)span.TotalDays, "day");
            }
            if (span.TotalDays < 365)
            {
                return Ago((int)(span.TotalDays / 30), "month");
            }
            return Ago((int)(span.TotalDays / 365), "year");
        }

        /// <summary>
        /// The text cut to at most max characters.
        /// </summary>
        public static string StringLength(this string text, int max) =>
            text is null || text.Length <= max ? text : text.Substring(0, max);

        /// <summary>
        /// The text of the markup, with its tags left out and its entities decoded.
        /// </summary>
        public static string GetHtmlText(this string html)
        {
            if (html is null)
            {
                return null;
            }
            var document = new HtmlAgilityPack.HtmlDocument();
            document.LoadHtml(html);
            return HtmlEntity.DeEntitize(document.DocumentNode.InnerText).Trim();
        }

        private static string Ago(int count, string unit) => $"{count} {unit}{(count == 1 ? string.Empty : "s")} ago";
    }
}
