/*
 * An empty model; the cache only stores and returns it by reference.
 */
namespace LordetixTechnologies.BloggerDotCore
{
    public class Comment
    {
    }
}
