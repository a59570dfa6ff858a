/*
 * Checks that the layout regions render their child markup, and that each one uses the Id, Class
 * and Style set on it once it has a tag name. The generic layout widget is expected to wrap its
 * content even without a tag name, and the widget placeholder to render nothing. Region builds a
 * helper from a tag string, so one theory covers all six helpers.
 */
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    public class LayoutTests
    {
        /// <summary>
        /// Returns dynamic so the theory can set Id, Class, Style and TagName on whichever type the
        /// tag picks; any tag not listed, such as "layoutwidget", falls through to LayoutWidget.
        /// </summary>
        private static dynamic Region(string tag) => tag switch
        {
            "layout" => new Layout(),
            "top" => new Top(),
            "right" => new Right(),
            "bottom" => new Bottom(),
            "left" => new Left(),
            _ => new LayoutWidget()
        };

        [Theory]
        [InlineData("layout", "<p>x</p>")]
        [InlineData("top", "<p>x</p>")]
        [InlineData("right", "<p>x</p>")]
        [InlineData("bottom", "<p>x</p>")]
        [InlineData("left", "<p>x</p>")]
        [InlineData("layoutwidget", "<div id=\"main\" class=\"wide\" style=\"color: red\"><p>x</p></div>")]
        public async Task RegionRendersAsItsTagNameWithIdClassAndStyle(string tag, string withoutTagName)
        {
            var helper = Region(tag);
            helper.Id = "main";
            helper.Class = "wide";
            helper.Style = "color: red";
            // With no TagName, the five regions are expected to emit only the child markup and
            // drop the attributes, while LayoutWidget wraps it in a div that carries all three.
            Assert.Equal(withoutTagName, (string)await Razor.Render(helper, tag, "<p>x</p>"));

            // Setting TagName on the same helper must then make every region, LayoutWidget
            // included, wrap the content in that element with all three attributes.
            helper.TagName = "section";
            Assert.Equal("<section id=\"main\" class=\"wide\" style=\"color: red\"><p>x</p></section>", (string)await Razor.Render(helper, tag, "<p>x</p>"));
        }

        [Fact]
        public async Task WidgetPlaceholderRendersNothing()
        {
            Assert.Equal(string.Empty, await Razor.Render(new Widget(), "widget", "<p>x</p>"));
        }
    }
}
