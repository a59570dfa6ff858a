/*
 * Checks the widget tag helpers, which repeat a template once per cached widget, filling elements
 * found by id. Region helpers read one list of a cached Model.Layout and add admin add and remove
 * links. ListWidgets reads a plain widget list and builds add links from a position taken from the
 * template itself. Each repetition is followed by Environment.NewLine.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Threading.Tasks;
using Model = LordetixTechnologies.BloggerDotCore;

namespace HtmlTagHelper.Tests
{
    public class WidgetTests
    {
        private const string Template = "<b id=\"name\"></b><a id=\"addlink\"></a><a id=\"removelink\"></a>";

        /// <summary>
        /// Returns a new array on every call, so each layout region gets its own; the middle widget
        /// has an empty Title.
        /// </summary>
        private static Model.Widget[] Widgets() => new[]
        {
            new Model.Widget { Title = "Search", Description = "Find a post", Name = "search", WidgetName = "SearchWidget" },
            new Model.Widget { Title = "", Description = "Untitled", Name = "blank", WidgetName = "BlankWidget" },
            new Model.Widget { Title = "Labels", Description = "Posts by label", Name = "labels", WidgetName = "LabelWidget" }
        };

        [Theory]
        [InlineData("topwidget", "/admin/widgets/top/", "/admin/removewidget/top/")]
        [InlineData("rightwidget", "/admin/widgets/right", "/admin/removewidget/right/")]
        [InlineData("bottomwidget", "/admin/widgets/bottom", "/admin/removewidget/bottom/")]
        [InlineData("leftwidget", "/admin/widgets/left", "/admin/removewidget/left/")]
        public async Task RegionWidgetsGetAddAndNumberedRemoveLinksSkippingUntitledOnes(string tag, string add, string remove)
        {
            var cache = Razor.NewCache();
            await cache.AddLayout(new Model.Layout { TopWidget = Widgets(), RightWidget = Widgets(), BottomWidget = Widgets(), LeftWidget = Widgets() });
            TagHelper helper = tag switch
            {
                "topwidget" => new TopWidget(cache),
                "rightwidget" => new RightWidget(cache),
                "bottomwidget" => new BottomWidget(cache),
                _ => new LeftWidget(cache)
            };

            var html = await Razor.Render(helper, tag, Template);

            // The untitled widget is skipped, and the remove index counts only rendered widgets:
            // Labels sits at array index 2 but gets 1. Only the top add link keeps a trailing
            // slash.
            Assert.Equal($"<b id=\"name\">Search</b><a id=\"addlink\" href=\"{add}\"></a><a id=\"removelink\" href=\"{remove}0\"></a>" + Environment.NewLine +
                $"<b id=\"name\">Labels</b><a id=\"addlink\" href=\"{add}\"></a><a id=\"removelink\" href=\"{remove}1\"></a>" + Environment.NewLine, html);
        }

        [Fact]
        public async Task WidgetListAddsEachWidgetToTheTemplatePosition()
        {
            var cache = Razor.NewCache();
            await cache.AddWidgets(Widgets());

            var html = await Razor.Render(new ListWidgets(cache), "listwidgets",
                "<input id=\"position\" value=\"right\"><b id=\"name\"></b><i id=\"description\"></i><a id=\"link\"></a>");

            // Names and descriptions come out upper-cased, and the link path joins position, Name
            // and WidgetName with slashes. The untitled widget is again left out.
            Assert.Equal("<input id=\"position\" value=\"right\"><b id=\"name\">SEARCH</b><i id=\"description\">FIND A POST</i><a id=\"link\" href=\"/admin/addwidget/right/search/SearchWidget\"></a>" + Environment.NewLine +
                "<input id=\"position\" value=\"right\"><b id=\"name\">LABELS</b><i id=\"description\">POSTS BY LABEL</i><a id=\"link\" href=\"/admin/addwidget/right/labels/LabelWidget\"></a>" + Environment.NewLine, html);
        }
    }
}
