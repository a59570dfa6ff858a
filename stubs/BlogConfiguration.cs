/*
 * Stand-in for the site's configuration (the IConfiguration of the models' namespace), which the
 * site that loads the tag helpers hands in: each key, such as BlogAddress, is read from the app's
 * own settings.
 */
namespace Stubs
{
    public class BlogConfiguration : LordetixTechnologies.BloggerDotCore.IConfiguration
    {
        private readonly Microsoft.Extensions.Configuration.IConfiguration Settings;

        public BlogConfiguration(Microsoft.Extensions.Configuration.IConfiguration settings)
        {
            Settings = settings;
        }

        public string this[string key] => Settings[key];
    }
}
