/*
 * A label's name, paired with one post filed under it.
 */
namespace LordetixTechnologies.BloggerDotCore
{
    public class Label
    {
        public string Name { get; set; }
        public Post Post { get; set; }
    }
}
