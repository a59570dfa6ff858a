/*
 * Reads settings by key; BlogConfiguration forwards each key to the app's configuration.
 */
namespace LordetixTechnologies.BloggerDotCore
{
    public interface IConfiguration
    {
        string this[string key] { get; }
    }
}
