/*
 * The template engine of the tag helpers. It parses a piece of markup with HtmlAgilityPack,
 * changes it in place and gives the markup back through HtmlString. Elements are found by id, by
 * a marker attribute such as ds-title whatever its value, or by tag and attribute value; every
 * element that matches is changed, and a target that is not in the markup is left alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace LordetixTechnologies.Extension
{
    public class HtmlDocument
    {
        private static readonly Dictionary<HtmlUrlType, (string Tag, string Attribute)> UrlSources = new()
        {
            [HtmlUrlType.Image] = ("img", "src")
        };

        private readonly HtmlAgilityPack.HtmlDocument Document;

        private HtmlDocument(HtmlAgilityPack.HtmlDocument document)
        {
            Document = document;
        }

        /// <summary>
        /// Parses the markup. With keepOriginalCase the markup is written back with the tag and
        /// attribute names as they were written, otherwise in lower case.
        /// </summary>
        public static HtmlDocument CreateFromHtmlContent(string html, bool keepOriginalCase = true)
        {
            var document = new HtmlAgilityPack.HtmlDocument { OptionOutputOriginalCase = keepOriginalCase };
            document.LoadHtml(html ?? string.Empty);
            return new HtmlDocument(document);
        }

        public string HtmlString => Document.DocumentNode.OuterHtml;

        public void SetAttribute(string id, string name, string value) => SetAttribute(ById(id), name, value);

        public string GetAttributeValue(string id, string name, string defaultValue = null) => GetAttributeValue(ById(id), name) ?? defaultValue;

        public void ReplaceContentById(string id, string html) => ReplaceContent(ById(id), html);

        public void AppendContentById(string id, string html)
        {
            foreach (var node in ById(id))
            {
                node.InnerHtml += html;
            }
        }

        public void RemoveById(string id)
        {
            foreach (var node in ById(id))
            {
                node.Remove();
            }
        }

        public void SetUnknownAttribute(string marker, string name, string value) => SetAttribute(ByMarker(marker), name, value);

        public string GetUnknownAttributeValue(string marker, string name) => GetAttributeValue(ByMarker(marker), name);

        public void ReplaceContentByAttribute(string marker, string html) => ReplaceContent(ByMarker(marker), html);

        /// <summary>
        /// Sets name to value on every element of the tag whose matchName attribute is matchValue,
        /// e.g. the content of the meta whose name is keywords.
        /// </summary>
        public void SetAttribute(string tag, string matchName, string matchValue, string name, string value)
        {
            var nodes = Document.DocumentNode.Descendants(tag)
                .Where(node => string.Equals(Value(node.Attributes[matchName]), matchValue, StringComparison.OrdinalIgnoreCase));
            SetAttribute(nodes, name, value);
        }

        public IEnumerable<string> GetAllUrls(HtmlUrlType urlType = HtmlUrlType.Image)
        {
            var (tag, attribute) = UrlSources[urlType];
            return Document.DocumentNode.Descendants(tag)
                .Select(node => Value(node.Attributes[attribute]))
                .Where(url => !string.IsNullOrWhiteSpace(url))
                .ToList();
        }

        private List<HtmlNode> ById(string id) =>
            Document.DocumentNode.Descendants().Where(node => string.Equals(node.Id, id, StringComparison.OrdinalIgnoreCase)).ToList();

        private List<HtmlNode> ByMarker(string marker) =>
            Document.DocumentNode.Descendants().Where(node => node.Attributes.Any(attribute => attribute.Name.Equals(marker, StringComparison.OrdinalIgnoreCase))).ToList();

        /// <summary>
        /// Attribute values are kept in the markup entity-encoded; a null value removes the
        /// attribute.
        /// </summary>
        private static void SetAttribute(IEnumerable<HtmlNode> nodes, string name, string value)
        {
            foreach (var node in nodes)
            {
                if (value is null)
                {
                    node.Attributes.Remove(name);
                }
                else
                {
                    node.SetAttributeValue(name, value.Replace("&", "&amp;").Replace("\"", "&quot;"));
                }
            }
        }

        private static string GetAttributeValue(IEnumerable<HtmlNode> nodes, string name) => Value(nodes.FirstOrDefault()?.Attributes[name]);

        private static string Value(HtmlAttribute attribute) => attribute is null ? null : HtmlEntity.DeEntitize(attribute.Value);

        private static void ReplaceContent(IEnumerable<HtmlNode> nodes, string html)
        {
            foreach (var node in nodes)
            {
                node.InnerHtml = html ?? string.Empty;
            }
        }
    }
}
