/*
 * Stand-in for the site's IMemoryCacheData, which the site that loads the tag helpers hands in:
 * each value is kept under its key in Microsoft.Extensions.Caching.Memory's IMemoryCache, and a
 * key with no value stored reads back as the type's default.
 */
using LordetixTechnologies.BloggerDotCore.Interface;
using Microsoft.Extensions.Caching.Memory;
using System.Threading.Tasks;

namespace Stubs
{
    public class MemoryCacheData : IMemoryCacheData
    {
        private readonly IMemoryCache MemoryCache;

        public MemoryCacheData(IMemoryCache memoryCache)
        {
            MemoryCache = memoryCache;
        }

        public Task Add(string key, object value)
        {
            MemoryCache.Set(key, value);
            return Task.CompletedTask;
        }

        public Task<T> Get<T>(string key) =>
            Task.FromResult(MemoryCache.TryGetValue(key, out T value) ? value : default);
    }
}
