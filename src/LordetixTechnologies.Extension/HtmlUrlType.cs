/*
 * Kinds of URL GetAllUrls can collect; Image reads img src.
 */
namespace LordetixTechnologies.Extension
{
    public enum HtmlUrlType
    {
        Image
    }
}
