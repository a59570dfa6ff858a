/*
 * One widget: display title and description plus two naming fields.
 */
namespace LordetixTechnologies.BloggerDotCore
{
    public class Widget
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string WidgetName { get; set; }
    }
}
