/*
 * Declares a typed cache keyed by strings, with synchronous and ValueTask-based get, try-get and
 * set, where set optionally takes a TimeSpan lifetime.
 */
using System;
using System.Threading.Tasks;

namespace VelriRen.Common.Caching
{
  public interface ICache
  {
    T Get<T>(string key);
    ValueTask<T> GetAsync<T>(string key);
    bool TryGet<T>(string key, out T item);
    ValueTask<(bool exists, T item)> TryGetAsync<T>(string key);

    void Set<T>(string key, T obj);
    void Set<T>(string key, T obj, TimeSpan validFor);

    ValueTask SetAsync<T>(string key, T obj);
    ValueTask SetAsync<T>(string key, T obj, TimeSpan validFor);
  }
}
