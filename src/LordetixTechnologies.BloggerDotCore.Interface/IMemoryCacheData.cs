/*
 * Stores values under string keys and reads them back as a requested type.
 */
using System.Threading.Tasks;

namespace LordetixTechnologies.BloggerDotCore.Interface
{
    public interface IMemoryCacheData
    {
        Task Add(string key, object value);
        Task<T> Get<T>(string key);
    }
}
