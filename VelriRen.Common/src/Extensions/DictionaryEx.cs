using System;
using System.Collections.Generic;

namespace VelriRen.Common.Extensions
{
  public static class DictionaryEx
  {
    /// <summary>
    /// Gets the value stored under key, or makes it with valueFactory, stores it under key and returns it.
    /// </summary>
    /// <param name="dictionary">The dictionary to look in.</param>
    /// <param name="key">The key of the value.</param>
    /// <param name="valueFactory">Makes the value when none is stored under key.</param>
    /// <returns>The stored or the new value.</returns>
    public static TValue GetValueOrNew<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Func<TValue> valueFactory)
    {
      // valueFactory is called only when the key is missing. A stored null or default counts as
      // present, and a throwing factory stores nothing.
      TValue value;
      if (!dictionary.TryGetValue(key, out value))
      {
        value = valueFactory();
        dictionary[key] = value;
      }
      return value;
    }
  }
}
